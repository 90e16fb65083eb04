/*
 * Contract that encrypts a string and decrypts a string, with no key passed in.
 */
namespace Dratanor.ConnectionManager.Common.Interfaces.Security
{
    public interface IEncryptionAlgorythm
    {
        string Encrypt(string toEncrypt);

        string Decrypt(string toDecrypt);
    }
}
