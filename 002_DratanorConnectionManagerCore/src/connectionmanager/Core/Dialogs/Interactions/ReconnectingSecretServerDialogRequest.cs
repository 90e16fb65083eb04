/*
 * Secret server dialog request carrying a second vault connection, separate from the inherited
 * Connection property.
 */
using Dratanor.ConnectionManager.SecretServer.Connections;

namespace Dratanor.ConnectionManager.Core.Dialogs.Interactions;

public sealed class ReconnectingSecretServerDialogRequest : SecretServerDialogRequest
{
    public IVaultConnection SecretServerConnection { get; set; }
}
