/*
 * Passes a password box's contents to the login view model as a SecureString and clears the box
 * when the view model asks. The constructor binds the view model's interaction and command onto
 * this view's properties one-way. After that, each password change runs the bound command, and
 * each Requested event from the interaction clears the box.
 */
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;
using System;
using System.Security;
using System.Windows;

namespace Dratanor.ConnectionManager.Wpf.Views.Dialogs
{
    [MvxWindowPresentation(Identifier = nameof(LoginLocalStorageDialogView), Modal = true)]
    public partial class LoginLocalStorageDialogView : DialogViewBase
    {

        public IMvxInteraction ClearPasswordInteraction
        {
            get => clearPasswordInteraction;

            // Detaches from the old interaction before storing the new one, so a replaced
            // interaction can no longer clear this box and the handler is never attached twice.
            set
            {
                if (clearPasswordInteraction != null)
                    clearPasswordInteraction.Requested -= ClearPasswordInteraction_Requested;

                clearPasswordInteraction = value;

                if (clearPasswordInteraction != null)
                    clearPasswordInteraction.Requested += ClearPasswordInteraction_Requested;
            }
        }

        public IMvxCommand UpdateSecurePasswordCommand
        {
            get;

            set;

        }

        private IMvxInteraction clearPasswordInteraction;

        public LoginLocalStorageDialogView()
        {
            InitializeComponent();
            // Gives the property a do-nothing command until the binding below replaces it with the
            // view model's command.
            UpdateSecurePasswordCommand = new MvxCommand<SecureString>(UpdateSecurePasswordAction);

            this.CreateBindingSet<LoginLocalStorageDialogView, LoginLocalStorageDialogViewModel>()
                .Bind(this).For(view => view.ClearPasswordInteraction).To(viewModel => viewModel.ClearPasswordBoxInteraction).OneWay()
                .Bind(this).For(view => view.UpdateSecurePasswordCommand).To(model => model.UpdateSecurePasswordCommand).OneWay()
                .Apply();
        }

        void ClearPasswordInteraction_Requested(object sender, EventArgs e)
        {
            PasswordBox.Clear();
        }

        private void UpdateSecurePasswordAction(SecureString securePassword)
        {
            return;
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Sends the whole current password on every change, not just the change.
            UpdateSecurePasswordCommand.Execute(PasswordBox.SecurePassword);
        }

        private void PasswordBox_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Some logic to focus on the textbox
            if (PasswordBox.IsEnabled)
            {
                // Moves keyboard focus to the box each time it becomes enabled.
                PasswordBox.Focus();
            }
        }
    }
}
