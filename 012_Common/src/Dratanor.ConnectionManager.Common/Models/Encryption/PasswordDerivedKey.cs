namespace Dratanor.ConnectionManager.Common.Models.Encryption
{
    /// <summary>
    /// A key derived from a password, with the salt it was derived with.
    /// </summary>
    public class PasswordDerivedKey
    {
        public byte[] Key { get; set; }

        public byte[] Salt { get; set; }
    }
}
