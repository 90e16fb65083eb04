/*
 * Contract for a synchronous check of a file path against a SecStr passphrase.
 */
namespace Dratanor.ConnectionManager.Core.Validation.Rules
{
    using Dratanor.ConnectionManager.SecureStrings;

    public interface IPassphraseFitsPrivateKeyFile
    {
        bool Validate(string filePath, SecStr passphrase);
    }
}
