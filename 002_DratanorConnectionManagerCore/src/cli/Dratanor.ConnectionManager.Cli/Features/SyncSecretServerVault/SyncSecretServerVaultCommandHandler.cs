/*
 * Fetches credentials for a secret from a destination repository adapter and copies the returned
 * user name and password onto the secret, choosing the RDP or SSH model by the secret's Type.
 * GetCredentialAsync awaits the adapter, writes the values into the secret, passes them to
 * FixSecret and returns them to the caller. Any other secret type throws NotSupportedException.
 */
using System;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Interfaces.Repository;
using Dratanor.ConnectionManager.Common.Models.Security;

namespace A.Dratanor.ConnectionManager.Cli.Features.SyncSecretServerVault
{
    /// <summary>
    /// Represents the main business logic for syncing a secret server vault.
    /// </summary>
    internal partial class SyncSecretServerVaultCommandHandler
    {
        private void FixSecret(Secret secret, EmbededCredentials creds)
        {
            // Dispatches on the Type flag rather than the runtime class, so the as-casts below
            // expect a secret marked Rdp to be an RdpSecret and one marked Ssh to be an SshSecret.
            switch (secret.Type)
            {
                case SecretType.Rdp:
                    var rdpSecret = secret as RdpSecret;
                    rdpSecret.UserName = creds.UserName;
                    rdpSecret.Password = creds.Password;
                    break;

                case SecretType.Ssh:
                    (secret as SshSecret).UserName = creds.UserName;
                    (secret as SshSecret).Password = creds.Password;
                    break;

                default:
                    throw new NotSupportedException();
            }
        }

        private async Task<Credentials> GetCredentialAsync(ISecretRepositoryAdapter destinationAdapter, Secret secret)
        {
            switch (secret.Type)
            {
                case SecretType.Rdp:
                    {
                        var modelNeeded = secret as RdpSecret;
                        // The adapter overload is chosen by the cast's static type, so this branch
                        // calls the RDP variant and the SSH branch calls its own.
                        var creds = await destinationAdapter.GetCredentials(secret as RdpSecret);
                        modelNeeded.Password = creds.Password;
                        modelNeeded.UserName = creds.UserName;
                        FixSecret(secret, creds);
                        return creds;
                    }

                case SecretType.Ssh:
                    {
                        var modelNeeded = secret as SshSecret;
                        var creds = await destinationAdapter.GetCredentials(secret as SshSecret);
                        modelNeeded.Password = creds.Password;
                        modelNeeded.UserName = creds.UserName;
                        FixSecret(secret, creds);
                        return creds;
                    }

                default: throw new NotSupportedException();
            }
        }
    }
}
