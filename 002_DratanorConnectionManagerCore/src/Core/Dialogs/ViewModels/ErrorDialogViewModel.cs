/*
 * Backs a modal error dialog. Prepare copies the request's flag, message and tag into bindable
 * properties. OkCommand or the base class's close action then ends the dialog through FinishDialog
 * with a true BoolDialogResponse.
 */
using System;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels.Result;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels
{
    public class ErrorDialogViewModel : DialogViewModelBase<ErrorDialogRequest, BoolDialogResponse>, ISessionDialogViewModel
    {
        public ErrorDialogViewModel(IMvxNavigationService navigationService, ILocalization localization, IAppWaitStateManager appWaitStateManager)
            : base(navigationService, localization, appWaitStateManager)
        {
            OkCommand = new MvxCommand(OkAction);
        }

        public IMvxCommand OkCommand { get; private set; }
        public IMvxCommand CopyErrorCommand { get; private set; }

        public string Message { get; set; }
        public string Title { get; set; }
        public string Tag { get; set; }
        public bool IsUnhandledException { get; set; }

        public override void Prepare(ErrorDialogRequest request)
        {
            base.Prepare(request);

            IsUnhandledException = request.IsUnhandledException;

            // For an unhandled exception the title is left as it was, so only handled errors reuse
            // the message text as the title.
            if (!IsUnhandledException)
                Title = request.Message;

            Message = request.Message;
            Tag = request.Tag;
        }

        /// <summary>
        /// Closing the dialog any other way is handled the same as pressing OK, so the caller
        /// receives true either way.
        /// </summary>
        protected override void CloseDialogAction()
        {
            OkAction();
        }

        /// <summary>
        /// Declared async void so it fits the parameterless MvxCommand action signature while still
        /// awaiting FinishDialog.
        /// </summary>
        private async void OkAction()
        {
            await FinishDialog(new BoolDialogResponse(true));
        }
    }
}
