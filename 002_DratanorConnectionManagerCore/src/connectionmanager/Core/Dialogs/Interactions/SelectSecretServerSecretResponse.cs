/*
 * Dialog result holding the selected secret's view model and, as a separate string, its secret
 * server URL.
 */
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;

namespace Dratanor.ConnectionManager.Core.Dialogs.Interactions;

public class SelectSecretServerSecretResponse : DialogResultResponse
{
    public SecretViewModel SelectedSecret { get; set; }
    public string SelectedSecretSecretServerUrl { get; set; }
}
