using Dratanor.ConnectionManager.SecureStrings;
using Rebex.Net;
namespace Dratanor.ConnectionManager.Core.Validation.Rules;

/// <summary>
/// SSH What If we need specific case of validation - For valid private key File and bad corresponding passphrase?
/// It has been resolved with the help of working with NuGet library - Rebex.SshShell.dll.
/// </summary>
internal class PassphraseFitsPrivateKeyFile : IPassphraseFitsPrivateKeyFile
{
    public bool Validate(string filePath, SecStr passphrase)
    {
        bool isValid = false;
        if (string.IsNullOrWhiteSpace(filePath))
        {
            // With no key file, a passphrase is valid only when it is absent or empty.
            isValid = passphrase is null || passphrase.IsNullOrEmpty();
        }
        else
        {
            try
            {
                // Loading the key with the passphrase is the test; any exception thrown here
                // leaves the result false.
                var sshPrivateKey = passphrase.UseString(cp => new SshPrivateKey(filePath, cp));
                isValid = true;
            }
            catch (Exception )
            {
            }
        }

        return isValid;
    }
}
