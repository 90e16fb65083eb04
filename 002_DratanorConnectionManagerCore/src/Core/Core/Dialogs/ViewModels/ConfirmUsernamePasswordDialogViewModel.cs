/*
 * Asks the user to confirm a user name and, when the request requires it, a password, then returns
 * them in a ConfirmUsernamePasswordResponse. Prepare copies the user name and tag from the
 * request. The password arrives either as plain text through Password or as a SecureString through
 * SetPasswordCommand; both paths update emptyPassword and the stored SecureString. Any property
 * change re-evaluates CanContinue, which enables Continue. Continue, Cancel and Close each finish
 * the dialog with a different response.
 */
using System.Net;
using System.Security;
using Dratanor.ConnectionManager.Common.Interfaces.Repository;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.Utils;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using AutoMapper;


namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels
{
    public class ConfirmUsernamePasswordDialogViewModel : DialogViewModelBase<ConfirmUsernamePasswordRequest, ConfirmUsernamePasswordResponse>, ISessionDialogViewModel
    {
        private string userName;
        private SecureString securePassword;
        /// <summary>
        /// This starts as true so Continue stays disabled until a password is set, unless no
        /// password is needed.
        /// </summary>
        private bool emptyPassword = true;

        public IMvxCommand<SecureString> SetPasswordCommand { get; private set; }

        public IMvxCommand ContinueCommand { get; private set; }

        public IMvxCommand CancelCommand { get; private set; }

        public string Tag { get; set; }

        public string UserName
        {
            get => userName;
            set
            {
                userName = value;
                RaisePropertyChanged(() => UserName);
            }
        }

        public string Password
        {
            // The getter always returns an empty string, so bindings never read the password back
            // as plain text. The value is kept only in SecurePassword.
            get => string.Empty;
            set
            {
                emptyPassword = string.IsNullOrWhiteSpace(value);
                // A whitespace-only value still counts as empty for CanContinue, although its
                // characters are stored.
                SecurePassword = value.ToSecureString();
            }
        }

        /// <summary>
        /// This reads the request field, so it is only valid after Prepare has run.
        /// </summary>
        public bool NeedPasswordForLogin => request.NeedPasswordForLogin;

        private SecureString SecurePassword
        {
            get => securePassword;
            set
            {
                securePassword = value;
                RaisePropertyChanged(() => Password);
            }
        }

        public ConfirmUsernamePasswordDialogViewModel(IMvxNavigationService navigationService, ILocalization localization,
            ISecretRepositoriesProvider secretRepositoriesProvider, IMapper mapper,
            IConfigurationManager configurationManager, IAppWaitStateManager appWaitStateManager) :
            base(navigationService, localization, appWaitStateManager)
        {

            SetPasswordCommand = new MvxCommand<SecureString>(SetPasswordAction);
            ContinueCommand = new MvxCommand(ContinueAction, CanContinue);
            CancelCommand = new MvxCommand(CancelAction);
        }

        private void SetPasswordAction(SecureString securePassword)
        {
            // A null or zero-length SecureString marks the password as empty.
            emptyPassword = securePassword == null || securePassword.Length == 0;
            SecurePassword = securePassword;
        }

        private async void ContinueAction()
        {
            await FinishDialog(
                new ConfirmUsernamePasswordResponse
                {
                    UserName = this.UserName,
                    Password = new NetworkCredential(string.Empty, SecurePassword).Password,
                    Result = true
                });
        }

        private async void CancelAction()
        {
            // Cancel returns Result = false without the user name.
            await FinishDialog(new ConfirmUsernamePasswordResponse { Result = false });
        }

        public override void Prepare(ConfirmUsernamePasswordRequest request)
        {
            base.Prepare(request);
            UserName = request.UserName;
            Tag = request.Tag;
        }

        protected override void CloseDialogAction()
        {
            CloseAction();
        }

        private bool CanContinue()
        {
            // For example, if UserName is "admin" and the password is empty, this returns true
            // when no password is needed and false when one is needed. A blank UserName always
            // returns false.
            return !string.IsNullOrWhiteSpace(UserName) && !(emptyPassword && NeedPasswordForLogin);
        }

        private async void CloseAction()
        {
            // Close returns the user name but leaves Result at its default, and sends no password.
            await FinishDialog(new ConfirmUsernamePasswordResponse { UserName = this.UserName });
        }


        protected override MvxInpcInterceptionResult InterceptRaisePropertyChanged(System.ComponentModel.PropertyChangedEventArgs changedArgs)
        {
            // Every property change, including Password through SecurePassword and UserName,
            // refreshes the Continue button's enabled state.
            ContinueCommand.RaiseCanExecuteChanged();
            return MvxInpcInterceptionResult.NotIntercepted;
        }
    }
}
