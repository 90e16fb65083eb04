/*
 * Input for secret server dialogs: a repository, a vault connection and a secret used for MFA; the
 * reconnecting request builds on it.
 */
using Dratanor.ConnectionManager.SecretServer.Connections;
using Dratanor.ConnectionManager.Common.Models;

namespace Dratanor.ConnectionManager.Core.Dialogs.Interactions;

public class SecretServerDialogRequest
{
    public SecretServerRepository Repository { get; set; }

    public IVaultConnection Connection { get; set; }

    public SecretServerSecret MfaSecret { get; set; }
}
