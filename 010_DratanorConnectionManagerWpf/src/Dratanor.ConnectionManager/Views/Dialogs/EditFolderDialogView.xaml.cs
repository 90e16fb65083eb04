/*
 * Code-behind for a modal folder-editing dialog that keeps a WPF PasswordBox in step with the view
 * model's SecurePassword. The view model pushes a password in through the bound SecurePassword
 * setter or the interaction handler, and every edit in the box goes back as a SecureString through
 * SetPasswordCommand.
 */
using System;
using System.Net;
using System.Security;
using System.Windows;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;
using MvvmCross.ViewModels;

namespace Dratanor.ConnectionManager.Wpf.Views.Dialogs
{
    [MvxWindowPresentation(Identifier = nameof(EditFolderDialogView), Modal = true)]
    public partial class EditFolderDialogView : DialogViewBase
    {
        public EditFolderDialogView()
        {
            InitializeComponent();
            var set = this.CreateBindingSet<EditFolderDialogView, EditFolderDialogViewModel>();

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
                // A null password leaves the box unchanged. Otherwise NetworkCredential unwraps
                // the SecureString into the plain string that PasswordBox.Password takes.
                if (value != null)
                {
                    PasswordBox.Password = new NetworkCredential(string.Empty, value).Password;
                }
            }
        }

        private void SetPasswordInteraction_Requested(object sender, EventArgs e)
        {
            // The interaction passes the password as the sender, so a sender that is not a string
            // makes this cast throw.
            PasswordBox.Password = (string)sender;
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            SetPasswordCommand.Execute(PasswordBox.SecurePassword);
        }
    }
}
