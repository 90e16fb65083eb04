using Dratanor.ConnectionManager.Common.Models.Security;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;

namespace Dratanor.ConnectionManager.Wpf.Views.Dialogs
{
    public partial class ConnectSecretServerDialogView
    {
        /// <summary>The kind of vault the dialog connects to (its view model's Type).</summary>
        private VaultType VaultType => (DataContext as ConnectSecretServerDialogViewModel)?.Type ?? VaultType.Unknown;
    }
}
