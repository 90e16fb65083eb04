/*
 * Dialog request for SSH secrets: user settings, a list of secrets and one secret, added to the
 * inherited parent-folder fields.
 */
using Dratanor.ConnectionManager.Common.Models;

namespace Dratanor.ConnectionManager.Core.Dialogs.Interactions;

public class SshSecretRequest : RepositoryEntityRequest
{
    public UserSettings UserSettings { get; set; }

    public List<SshSecret> Secrets { get; set; }

    public SshSecret Secret { get; set; }
}
