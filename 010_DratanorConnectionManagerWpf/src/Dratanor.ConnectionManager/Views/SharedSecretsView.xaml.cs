using Dratanor.ConnectionManager.Core.ViewModels;
using Dratanor.ConnectionManager.Wpf.Attributes;
using MvvmCross.Platforms.Wpf.Views;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dratanor.ConnectionManager.Wpf.Views
{
    [TabPresentation(ShowInMainWindow = true, TabControl = "AppTabs", ContextTab = true, OpenNewTab = false)]
    public partial class SharedSecretsView : MvxWpfView
    {
        public SharedSecretsView()
        {
            InitializeComponent();
        }

        private void SharedGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ((SharedSecretsViewModel)DataContext).ItemSelectedCommand.Execute(SharedGrid.SelectedItem);
        }

        private void TbFilter_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ((SharedSecretsViewModel)DataContext).FilterChangedCommand.Execute(((TextBox)sender).Text);
            }
        }
    }
}
