/*
 * Request listing the launchers offered for a named secret.
 */
using Dratanor.ConnectionManager.Common.Models;

namespace Dratanor.ConnectionManager.Core.Dialogs.Interactions;

public class SelectSecretLauncherRequest
{
    public List<SecretLauncher> Launchers { get; set; }

    /// <summary>
    /// The internal setter means only code in this assembly can assign the name.
    /// </summary>
    public string SecretName { get; internal set; }

    public bool IsBulkOpen { get; set; } = false;
}
