/*
 * Result naming the chosen launcher and whether to reuse it for other secrets.
 */
using Dratanor.ConnectionManager.Common.Models;

namespace Dratanor.ConnectionManager.Core.Dialogs.Interactions;

public class SelectSecretLauncherResponse : DialogResultResponse
{
    public SecretLauncher Launcher { get; set; }

    public bool UseLauncherForOtherSecrets { get; set; }
}
