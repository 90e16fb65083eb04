/*
 * Contract for password-based string encryption: text is encrypted to a string and decrypted back
 * to a string or to raw bytes.
 */
using System.Security;

namespace Dratanor.ConnectionManager.LocalStorage
{
    public interface IEncryptStringAlgorithm
    {
        string EncryptWithPassword(string content, SecureString password);
        string DecryptWithPassword(string content, SecureString password);
        string DecryptWithPasswordFeeble(string content, SecureString password);
        byte[] DecryptWithPasswordToBytes(string content, SecureString password);
    }
}
