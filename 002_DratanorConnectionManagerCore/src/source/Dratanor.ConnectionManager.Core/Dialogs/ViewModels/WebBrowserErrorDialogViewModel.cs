/*
 * View model for a web browser error dialog, built from a request that supplies localized texts,
 * an icon, a link and up to two format arguments. It subscribes to sign-in cancellation messages
 * when created and removes that subscription in FinishDialog, so a cancelled sign-in elsewhere
 * closes the dialog. Confirm finishes with Continue true, and Cancel or close finishes with
 * Continue false. Both responses carry the do-not-show-again choice.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.Messages;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels
{
    public class WebBrowserErrorDialogViewModel : DialogViewModelBase<WebBrowserErrorRequest, WebBrowserErrorResponse>, ISessionDialogViewModel
    {
        #region Fields

        private readonly MvxSubscriptionToken signinCanceledMessageToken;
        private readonly IMvxMessenger messenger;

        #endregion

        #region Constructor

        public WebBrowserErrorDialogViewModel(IMvxNavigationService navigationService, ILocalization localization, IMvxMessenger messenger,
            IAppWaitStateManager appWaitStateManager) : base(navigationService, localization, appWaitStateManager)
        {
            ConfirmCommand = new MvxCommand(ConfirmAction);
            CancelCommand = new MvxCommand(CloseDialogAction);
            this.messenger = messenger;
            // The token is kept so FinishDialog can unsubscribe later.
            signinCanceledMessageToken = messenger.SubscribeOnMainThread<SigninCanceledMessage>(SigninCanceledAction);
        }

        #endregion

        #region Public Bindable Properties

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

        public bool DoNotShowMore { get; set; }

        #endregion

        #region Public commands

        public IMvxCommand ConfirmCommand { get; private set; }

        public IMvxCommand CancelCommand { get; private set; }

        #endregion

        public override void Prepare(WebBrowserErrorRequest request)
        {
            base.Prepare(request);

            Title = TextSource.GetText(request.Title);
            Message = TextSource.GetText(request.Message);
            if (request.Info != null)
            {
                 Info = TextSource.GetText(request.Info);
            }
            Icon = request.Icon;
            Link = request.Link;
            // A null or empty link text falls back to showing the raw link itself.
            if (string.IsNullOrEmpty(request.LinkText))
            {
                LinkText = Link;
            }
            else
            {
                // A given link text is looked up under this class's name as the localization
                // section.
                LinkText = localization.TryGetText(GetType().Name, request.LinkText);
            }
            Tag = request.Tag;

            if (request.Icon == NotifyDialogIcon.RestrictedMode)
            {
                // The timer value comes from AnotherArgument. Text that is not an integer, such as
                // "abc", leaves TimerTime at 0.
                int.TryParse(request.AnotherArgument, out var timerTime);
                TimerTime = timerTime;
                // In this branch AnotherArgument takes the request's Argument, and OriginMessage
                // keeps the localized message before the formatting below.
                AnotherArgument = request.Argument;
                OriginMessage = TextSource.GetText(request.Message);
            }
            if (request.Argument != null)
            {
                // Argument fills {0} and AnotherArgument fills {1}: a Title of "Blocked for {0}"
                // with Argument "example" becomes "Blocked for example". Message is formatted only
                // when it is not null.
                Title = string.Format(Title, request.Argument, request.AnotherArgument);
                if (Message != null)
                {
                    Message = string.Format(Message, request.Argument, request.AnotherArgument);
                }
            }
        }


        #region Response
        protected override async Task FinishDialog(WebBrowserErrorResponse response)
        {
            // Drops the sign-in subscription before finishing, whichever path finishes the dialog.
            messenger.Unsubscribe<SigninCanceledMessage>(signinCanceledMessageToken);
            await base.FinishDialog(response);
        }
        private void SigninCanceledAction(SigninCanceledMessage message)
        {
            // A cancelled sign-in closes the dialog the same way Cancel does, with Continue false.
            CloseDialogAction();
        }

        protected override void CloseDialogAction()
        {
            FinishDialog(new WebBrowserErrorResponse { DoNoShowAgain = DoNotShowMore, Continue = false });
        }

        private void ConfirmAction()
        {
            FinishDialog(new WebBrowserErrorResponse { DoNoShowAgain = DoNotShowMore, Continue = true });
        }
        #endregion
    }
}
