/*
 * Turns a NotificationRequest into the localized text, icon, link and button labels of a
 * notification dialog. It then closes the dialog with a NotificationResponse that marks which of
 * three buttons was chosen. Prepare resolves each text through TextSource and fills placeholders
 * in Title and Message from the request's two arguments. On construction the view model subscribes
 * to SigninCanceledMessage, so a canceled sign-in closes the dialog just as Cancel does.
 * FinishDialog drops that subscription before passing the response to the base class, and the base
 * class's close path also counts as Cancel.
 */
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.Messages;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using System;
using System.Threading.Tasks;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels
{
    public class NotifyDialogViewModel : DialogViewModelBase<NotificationRequest, NotificationResponse>, ISessionDialogViewModel
    {
        /// <summary>
        /// Kept so FinishDialog can remove exactly this subscription.
        /// </summary>
        private readonly MvxSubscriptionToken signinCanceledMessageToken;
        private readonly IMvxMessenger messenger;

        public NotifyDialogViewModel(IMvxNavigationService navigationService,
            ILocalization localization,
            IMvxMessenger messenger,
            IAppWaitStateManager appWaitStateManager) : base(navigationService, localization, appWaitStateManager)
        {
            CancelCommand = new MvxCommand(CancelAction);
            ConfirmCommand = new MvxCommand(ConfirmAction);
            AlternateCommand = new MvxCommand(AlternateAction);

            this.messenger = messenger;
            // Subscribing on the main thread means the cancel handler, and the dialog close it
            // triggers, run on the UI thread.
            signinCanceledMessageToken = messenger.SubscribeOnMainThread<SigninCanceledMessage>(SigninCanceledAction);
        }

        public NotifyDialogIcon Icon { get; set; }

        public bool ShowInfo { get; set; }

        public string Tag { get; set; }

        public string Info { get; set; }

        public string Link { get; set; }

        public string LinkText { get; set; }

        public string Title { get; set; }

        public string Message { get; set; }

        public string OriginMessage { get; set; }

        public int TimerTime { get; set; }

        public string AnotherArgument { get; set; }

        public string CancelButtonName { get; set; }

        public string ConfirmButtonName { get; set; }

        public string AlternateButtonName { get; set; }

        public IMvxCommand CancelCommand { get; private set; }

        public IMvxCommand ConfirmCommand { get; private set; }

        public IMvxCommand AlternateCommand { get; private set; }

        public override void Prepare(NotificationRequest request)
        {
            base.Prepare(request);

            // Title is always looked up, while Message and Info stay null when the request leaves
            // them out.
            Title = TextSource.GetText(request.Title);
            if (request.Message != null)
            {
                Message = TextSource.GetText(request.Message);
            }

            if (request.Info != null)
            {
                Info = TextSource.GetText(request.Info);
            }

            Icon = request.Icon;

            Link = request.Link;

            // With no link text, the raw link serves as its own label; otherwise the text is
            // looked up in localization under this type's name.
            if (string.IsNullOrEmpty(request.LinkText))
            {
                LinkText = Link;
            }
            else
            {
                LinkText = localization.TryGetText(GetType().Name, request.LinkText);
            }

            Tag = request.Tag;

            // For the timer icon, AnotherArgument is read as the timer length; a null or
            // non-numeric value leaves TimerTime at 0 because int.TryParse sets its output to 0 on
            // failure. The unformatted localized message is kept in OriginMessage before the
            // formatting below changes Message.
            if (request.Icon == NotifyDialogIcon.Timer)
            {
                var time = 0;
                int.TryParse(request.AnotherArgument, out time);
                TimerTime = time;
                AnotherArgument = request.Argument;
                OriginMessage = TextSource.GetText(request.Message);
            }
            // Argument fills {0} and AnotherArgument fills {1}: a title "Retry {0} in {1}s" with
            // Argument "srv" and AnotherArgument "30" becomes "Retry srv in 30s". Nothing is
            // formatted when Argument is null.
            if (request.Argument != null)
            {
                Title = string.Format(Title, request.Argument, request.AnotherArgument);

                if (Message != null)
                {
                    Message = string.Format(Message, request.Argument, request.AnotherArgument);
                }
            }

            // The confirm label is always resolved; the cancel and alternate labels stay null
            // unless the request names them.
            ConfirmButtonName = TextSource.GetText(request.ConfirmButtonName);

            if (request.CancelButtonName != null)
            {
                CancelButtonName = TextSource.GetText(request.CancelButtonName);
            }

            if (request.AlternateButtonName != null)
            {
                AlternateButtonName = TextSource.GetText(request.AlternateButtonName);
            }
        }

        protected override async Task FinishDialog(NotificationResponse response)
        {
            // Unsubscribing first means a later SigninCanceledMessage no longer reaches this
            // dialog once it is finishing.
            messenger.Unsubscribe<SigninCanceledMessage>(signinCanceledMessageToken);

            await base.FinishDialog(response);
        }

        /// <summary>
        /// async void lets the method serve as the plain Action that MvxCommand expects; callers
        /// cannot await it.
        /// </summary>
        private async void CancelAction()
        {
            await FinishDialog(new NotificationResponse { CancelButtonSelected = true });
        }

        private async void ConfirmAction()
        {
            await FinishDialog(new NotificationResponse { ConfirmButtonSelected = true });
        }

        private async void AlternateAction()
        {
            await FinishDialog(new NotificationResponse { AlternateButtonSelected = true });
        }

        /// <summary>
        /// A canceled sign-in ends the dialog with the same response as the Cancel button.
        /// </summary>
        private void SigninCanceledAction(SigninCanceledMessage message)
        {
            CancelAction();
        }

        protected override void CloseDialogAction()
        {
            CancelAction();
        }
    }
}
