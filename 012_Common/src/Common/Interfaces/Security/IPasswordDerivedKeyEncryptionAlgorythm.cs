/*
 * Contract that derives a key from a password and uses that key to encrypt or decrypt string
 * content.
 */
using Dratanor.ConnectionManager.Common.Models.Encryption;

namespace Dratanor.ConnectionManager.Common.Interfaces.Security
{
    public interface IPasswordDerivedKeyEncryptionAlgorythm
    {
        PasswordDerivedKey CreatePasswordDerivedKey(string password);
        string Encrypt(string content, PasswordDerivedKey key);
        string Decrypt(string content, PasswordDerivedKey key);
    }
}
