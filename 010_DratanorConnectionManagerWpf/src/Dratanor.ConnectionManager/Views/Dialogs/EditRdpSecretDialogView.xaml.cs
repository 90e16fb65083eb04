/*
 * Code-behind for a modal dialog that edits an RDP secret, keeping a WPF PasswordBox and the view
 * model's SecurePassword in step in both directions. The bound SecurePassword setter or the
 * interaction handler writes into the box, and each change in the box goes back through
 * SetPasswordCommand as a SecureString. It also switches the drives check box from three-state to
 * two-state on its first click.
 */
using System;
using System.Net;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.SecretServer;
using Dratanor.ConnectionManager.Wpf.UserControls;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.Core;
using MvvmCross.Navigation;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;

namespace Dratanor.ConnectionManager.Wpf.Views.Dialogs
{
    [MvxWindowPresentation(Identifier = nameof(EditRdpSecretDialogView), Modal = true)]
    public partial class EditRdpSecretDialogView : DialogViewBase
    {
        public EditRdpSecretDialogView()
        {
            InitializeComponent();
            var set = this.CreateBindingSet<EditRdpSecretDialogView, EditRdpSecretDialogViewModel>();

            set.Bind(this)
                .For(view => view.SetPasswordCommand)
                .To(model => model.SetPasswordCommand)
                .OneWay();

            set.Bind(this)
                .For(view => view.SecurePassword)
                .To(viewModel => viewModel.SecurePassword)
                .TwoWay();

            set.Apply();
        }

        public IMvxCommand SetPasswordCommand { get; set; }

        public SecureString SecurePassword
        {
            get { return null; }
            set
            {
                // Null is ignored. Otherwise NetworkCredential turns the SecureString into the
                // plain string that PasswordBox.Password takes, and that assignment raises
                // PasswordChanged, which sends the value back to the view model.
                if (value != null)
                {
                    PasswordBox.Password = new NetworkCredential(string.Empty, value).Password;
                }
            }
        }

        private void SetPasswordInteraction_Requested(object sender, EventArgs e)
        {
            PasswordBox.Password = (string)sender;
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Runs both for typed edits and for programmatic assignments, so the view model
            // receives the box's current content either way.
            SetPasswordCommand.Execute(PasswordBox.SecurePassword);
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Tricky state, avoid third state after click manager if as on the diagram in the link:
            // https://learn.microsoft.com/en-us/previous-versions/ms754184(v=vs.110)
            if (chbDrives.IsThreeState)
            {
                // Once IsThreeState is off, later clicks only toggle between checked and
                // unchecked. This click ends on checked whatever state the click itself produced.
                chbDrives.IsThreeState = false;
                chbDrives.IsChecked = true;
            }
        }
    }
}
