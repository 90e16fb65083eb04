/*
 * Code-behind for a modal dialog that creates an RDP secret, passing password changes to the view
 * model as a SecureString and taking the drives check box out of its three-state mode.
 */
using System.Security;
using System.Windows;
using System.Windows.Controls;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;

namespace Dratanor.ConnectionManager.Wpf.Views.Dialogs
{
    [MvxWindowPresentation(Identifier = nameof(CreateRdpSecretDialogView), Modal = true)]
    public partial class CreateRdpSecretDialogView : DialogViewBase
    {
        public IMvxCommand SetPasswordCommand { get; set; }

        public CreateRdpSecretDialogView()
        {
            InitializeComponent();

            var bindingSet = this.CreateBindingSet<CreateRdpSecretDialogView, CreateRdpSecretDialogViewModel>();
            bindingSet.Bind(this).For(view => view.SetPasswordCommand).To(model => model.SetPasswordCommand).OneWay();
            bindingSet.Apply();
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            SetPasswordCommand.Execute(PasswordBox.SecurePassword);
        }

        /// <summary>
        /// If the drives box starts out three-state, the first click turns that mode off and forces
        /// it to checked, whatever state the click toggled to; later clicks then switch only
        /// between checked and unchecked.
        /// </summary>
        private void ChbDrives_Click(object sender, RoutedEventArgs e)
        {
            if (chbDrives.IsThreeState)
            {
                chbDrives.IsThreeState = false;
                chbDrives.IsChecked = true;
            }
        }
    }
}
