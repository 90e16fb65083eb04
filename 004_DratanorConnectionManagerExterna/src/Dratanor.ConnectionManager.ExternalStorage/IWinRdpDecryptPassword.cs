namespace Dratanor.ConnectionManager.ExternalStorage
{
    /// <summary>
    /// Platform specific decrypting password
    /// </summary>
    public interface IWinRdpDecryptPassword
    {
        /// <summary>
        /// Unlike the RdcMan variant, the out password is non-nullable in this signature.
        /// </summary>
        bool TryDecryptRdpPassword(string encPassword, out string password);
    }
}
