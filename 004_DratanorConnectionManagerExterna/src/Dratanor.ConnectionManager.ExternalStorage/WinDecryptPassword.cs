using System.Security.Cryptography;
using System.Text;

namespace Dratanor.ConnectionManager.ExternalStorage
{
    /// <summary>
    /// Decrypts the passwords RDCMan stores (base64 of a DPAPI blob of the current user).
    /// Where DPAPI does not exist the password is left out.
    /// </summary>
    public class WinDecryptPassword : IWinDecryptPassword
    {
        public bool TryDecryptRdcMan(string encPassword, out string? password)
        {
            password = null;
            if (!OperatingSystem.IsWindows() || string.IsNullOrEmpty(encPassword))
            {
                return false;
            }

            try
            {
                password = Unprotect(Convert.FromBase64String(encPassword));
                return true;
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException)
            {
                return false;
            }
        }

        internal static string Unprotect(byte[] blob)
        {
            var plain = ProtectedData.Unprotect(blob, null, DataProtectionScope.CurrentUser);
            return Encoding.Unicode.GetString(plain).TrimEnd('\0');
        }
    }

    /// <summary>
    /// Decrypts the "password 51" value of an .rdp file (hexadecimal DPAPI blob).
    /// Where DPAPI does not exist the password is left out.
    /// </summary>
    public class WinRdpDecryptPassword : IWinRdpDecryptPassword
    {
        public bool TryDecryptRdpPassword(string encPassword, out string password)
        {
            password = null;
            if (!OperatingSystem.IsWindows() || string.IsNullOrEmpty(encPassword))
            {
                return false;
            }

            try
            {
                password = WinDecryptPassword.Unprotect(Convert.FromHexString(encPassword));
                return true;
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException)
            {
                return false;
            }
        }
    }
}
