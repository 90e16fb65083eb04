/*
 * View model for a session inactivity prompt that waits for the user to confirm with OK, or
 * finishes on its own once a timeout elapses. Prepare starts the timeout task. OK, the timer and a
 * close request then race to finish the dialog, and a shared flag lets only the first of them send
 * a response. OK yields true, while the timeout and closing both yield false.
 */
using System;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System.Threading;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels
{
    public class SessionInactivityDialogViewModel : DialogViewModelBase<SessionInactivityDialogRequest, BoolDialogResponse>, ISessionDialogViewModel
    {
        #region Fields

        private string message;
        private readonly CancellationTokenSource cancelTokenSource = new CancellationTokenSource();
        private Task checkUserActionTimeoutTask;
        /// <summary>
        /// Holds 0 while the dialog is open and is set to 1 atomically by whichever path finishes
        /// it first.
        /// </summary>
        private int finishDialogFlag = 0;

        #endregion

        #region Constructor

        public SessionInactivityDialogViewModel(IMvxNavigationService navigationService, ILocalization localization,
            IAppWaitStateManager appWaitStateManager) : base(navigationService, localization, appWaitStateManager)
        {
            OkCommand = new MvxCommand(OkAction);
        }

        #endregion

        #region Public Properties

        public MvxCommand OkCommand { get; private set; }

        #endregion

        #region Bindable Properties

        public string Tag { get; set; }

        public string Message
        {
            get => message;
            set { message = value; RaisePropertyChanged(() => Message); }
        }

        #endregion

        public override void Prepare(SessionInactivityDialogRequest request)
        {
            base.Prepare(request);

            Tag = request.Tag;
            // Fills the localized message with the inactivity minutes and the OK button's label.
            Message = string.Format(TextSource.GetText("Message"), request.InactivityMinutes, TextSource.GetText("Button_Ok"));
            checkUserActionTimeoutTask = CheckUserActionTimeout(request.UserActionTimeoutMinutes);
        }

        #region Check User Timer Timeout

        private async Task CheckUserActionTimeout(int timeoutMinutes)
        {
            try
            {
                // Minutes become milliseconds: 5 gives 5 * 60 * 1000 = 300000. With 0 the delay
                // ends at once and the dialog finishes with false.
                await Task.Delay(timeoutMinutes * 60 * 1000, cancelTokenSource.Token);
                // Returns if OK or close already took the flag, so the dialog is never finished
                // twice.
                if (Interlocked.CompareExchange(ref finishDialogFlag, 1, 0) == 1)
                    return;
                await FinishDialog(new BoolDialogResponse(false));
            }
            catch (OperationCanceledException)
            {
            }
        }

        #endregion

        #region Close Dialog

        protected override async void CloseDialogAction()
        {
            if (Interlocked.CompareExchange(ref finishDialogFlag, 1, 0) == 1)
                return;
            // Cancelling stops the pending delay, which then throws OperationCanceledException
            // that the timeout task swallows.
            cancelTokenSource.Cancel();
            await FinishDialog(new BoolDialogResponse(false));
        }

        #endregion

        #region Ok Dialog

        private async void OkAction()
        {
            if (Interlocked.CompareExchange(ref finishDialogFlag, 1, 0) == 1)
                return;
            cancelTokenSource.Cancel();
            await FinishDialog(new BoolDialogResponse(true));
        }

        #endregion
    }
}
