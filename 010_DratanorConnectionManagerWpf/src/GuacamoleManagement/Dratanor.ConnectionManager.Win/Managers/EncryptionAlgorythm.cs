/*
 * Turns strings into hex text protected with Windows DPAPI under the current user scope, and back
 * again. Encrypt encodes the text as UTF-16, protects the bytes and hex-encodes them, and Decrypt
 * reverses those steps. Only the same user account can unprotect the result. Decrypt logs any
 * failure and returns null instead of throwing.
 */
using Dratanor.ConnectionManager.Common.Interfaces.Security;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Dratanor.ConnectionManager.Wpf.Managers
{

    internal class EncryptionAlgorythm : IEncryptionAlgorythm
    {
        readonly ILogger<EncryptionAlgorythm> log;

        public EncryptionAlgorythm(ILoggerFactory logProvider)
        {
            log = logProvider.CreateLogger<EncryptionAlgorythm>();
        }

        public string Encrypt(string toEncrypt)
        {
            // Null input is treated as an empty string, so it is protected rather than rejected.
            byte[] hexToEncrypt = Encoding.Unicode.GetBytes(toEncrypt ?? string.Empty); 

            byte[] hex = ProtectedData.Protect(hexToEncrypt, null, DataProtectionScope.CurrentUser);

            return ToHexString(hex);
        }

        public string Decrypt(string toDecrypt)
        {
            try
            {
                byte[] data = FromHexString(toDecrypt);

                byte[] decryptedHex = ProtectedData.Unprotect(data, null, DataProtectionScope.CurrentUser);

                return Encoding.Unicode.GetString(decryptedHex);
            }
            catch (Exception e)
            {
                log.LogWarning("Error decrypting data file.", e);
                return null;
            }
        }

        /// <summary>
        /// Writes each byte as two lowercase hex digits: bytes 0x0A, 0xFF become "0aff". Null
        /// yields an empty string.
        /// </summary>
        private string ToHexString(byte[] bytes)
        {
            if (bytes == null)
                return string.Empty;

            return bytes.Aggregate(new StringBuilder(), (sb, b) => sb.AppendFormat("{0:x2}", b)).ToString();
        }

        /// <summary>
        /// Inverse of ToHexString, reading two characters per byte: "0aff" gives 0x0A, 0xFF.
        /// Odd-length input such as "abc" throws, and so does a non-hex pair through
        /// Convert.ToByte; inside Decrypt both cases end as null.
        /// </summary>
        private byte[] FromHexString(string hexadecimal)
        {
            // Null or empty text yields an empty array rather than an error.
            if (string.IsNullOrEmpty(hexadecimal))
                return new byte[] { };

            if ((hexadecimal.Length & 1) == 1)
                throw new Exception("The hexadecimal string must have an even length (2 characters per byte).");

            var hexLength = hexadecimal.Length;
            var bytes = new byte[hexLength / 2];
            var hexBytePosition = 0;
            int byteArrayPosition = 0;

            while (hexBytePosition < hexLength)
            {
                bytes[byteArrayPosition] = Convert.ToByte(hexadecimal.Substring(hexBytePosition, 2), 16);
                hexBytePosition += 2;
                byteArrayPosition++;
            }

            return bytes;
        }
    }
}
