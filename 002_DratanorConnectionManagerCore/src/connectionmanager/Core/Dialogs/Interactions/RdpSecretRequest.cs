/*
 * Dialog request for RDP secrets: user settings, a list of secrets and one secret, added to the
 * inherited parent-folder fields.
 */
using Dratanor.ConnectionManager.Common.Models;

namespace Dratanor.ConnectionManager.Core.Dialogs.Interactions;

public class RdpSecretRequest : RepositoryEntityRequest
{
    public UserSettings UserSettings { get; set; }

    public List<RdpSecret> Secrets { get; set; }

    public RdpSecret Secret { get; set; }
}
