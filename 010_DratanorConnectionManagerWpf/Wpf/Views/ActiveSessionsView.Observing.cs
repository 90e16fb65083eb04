using System.Linq;
using System.Windows;
using Dratanor.ConnectionManager.Core.ViewModels;

namespace Dratanor.ConnectionManager.Wpf.Views
{
    public partial class ActiveSessionsView
    {
        /// <summary>
        /// While the view is visible its sessions are observed (their screenshots are taken); when it is hidden, none is.
        /// </summary>
        private void MvxWpfView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext is ActiveSessionsViewModel viewModel)
                viewModel.UpdateObservingSessions(IsVisible ? viewModel.Sessions?.Select(s => s.SessionId).ToList() : null);
        }
    }
}
