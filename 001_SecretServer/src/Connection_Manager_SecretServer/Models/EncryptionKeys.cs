/*
 * Internal holder for two key and IV byte-array pairs, stored by reference.
 */
namespace Dratanor.ConnectionManager.SecretServer.Models
{
    internal class EncryptionKeys
    {
        public byte[] Key { get; set; }
        public byte[] Iv { get; set; }
        public byte[] SessionKey { get; set; }
        public byte[] SessionIv { get; set; }
    }
}
