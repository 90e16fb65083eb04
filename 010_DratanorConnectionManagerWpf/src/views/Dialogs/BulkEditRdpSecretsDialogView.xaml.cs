using System.Windows;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;

namespace Dratanor.ConnectionManager.Wpf.Views.Dialogs
{
    [MvxWindowPresentation(Identifier = nameof(BulkEditRdpSecretsDialogView), Modal = true)]
    public partial class BulkEditRdpSecretsDialogView : DialogViewBase
    {
        public IMvxCommand SetPasswordCommand { get; set; }

        public BulkEditRdpSecretsDialogView()
        {
            InitializeComponent();

            var bindingSet = this.CreateBindingSet<BulkEditRdpSecretsDialogView, BulkEditRdpSecretsDialogViewModel>();
            bindingSet.Bind(this).For(view => view.SetPasswordCommand).To(model => model.SetPasswordCommand).OneWay();
            bindingSet.Apply();
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            SetPasswordCommand.Execute(PasswordBox.SecurePassword);
        }

        // CanEditOptions raises no change of its own: announce it, so the local resources' boxes and Save follow the box.
        private void EditLocalResources_Click(object sender, RoutedEventArgs e)
        {
            ((BulkEditRdpSecretsDialogViewModel)DataContext).RaisePropertyChanged(nameof(BulkEditRdpSecretsDialogViewModel.CanEditOptions));
        }
    }
}
