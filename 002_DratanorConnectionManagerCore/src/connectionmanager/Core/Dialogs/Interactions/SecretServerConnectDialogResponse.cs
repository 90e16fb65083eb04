/*
 * Connect dialog result that adds a vault connection and a platform token to the repository it
 * inherits.
 */
using Dratanor.ConnectionManager.SecretServer.Connections;
using Dratanor.ConnectionManager.Common.Models;

namespace Dratanor.ConnectionManager.Core.Dialogs.Interactions;

public class SecretServerConnectDialogResponse : SecretServerDialogResponse
{
    public IVaultConnection Connection { get; set; }

    public PlatformToken Token { get; set; }
}
