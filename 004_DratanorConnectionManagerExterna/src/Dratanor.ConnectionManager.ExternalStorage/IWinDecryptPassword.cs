namespace Dratanor.ConnectionManager.ExternalStorage
{
    /// <summary>
    /// Provides RDCMan.exe encrypt/decrypt password support on cross-platform
    /// </summary>
    public interface IWinDecryptPassword
    {

        /// <summary>
        /// The password is nullable here; read it only after a true return.
        /// </summary>
        bool TryDecryptRdcMan(string encPassword, out string? password);
    }
}
