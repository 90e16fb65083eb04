/*
 * Backs an error dialog that can carry a details text and a link. Prepare localizes the title,
 * message and link caption, and ShowLinkCommand opens the link through the browser manager. OK or
 * close finishes the dialog with an empty DummyResponse, so the caller learns only that it was
 * dismissed.
 */
using System;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels.Result;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Common.Interfaces;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels
{
    public class ErrorSmartDialogViewModel : DialogViewModelBase<ErrorSmartDialogRequest, DummyResponse>
    {
        private readonly IBrowserManager browserManager;

        public ErrorSmartDialogViewModel(IMvxNavigationService navigationService, ILocalization localization, IAppWaitStateManager appWaitStateManager, IBrowserManager browserManager)
            : base(navigationService, localization, appWaitStateManager)
        {
            this.browserManager = browserManager;
            OkCommand = new MvxCommand(OkAction);
            ShowLinkCommand = new MvxCommand(ShowLinkAction);
        }

        public IMvxCommand OkCommand { get; private set; }
        public IMvxCommand ShowLinkCommand { get; private set; }

        public string Title { get; set; }
        public string Message { get; set; }
        public string Details { get; set; }
        public string Link { get; set; }
        public string LinkText { get; set; }

        public override void Prepare(ErrorSmartDialogRequest request)
        {
            // Text lookups use GetType().Name as their scope, so a subclass would look up its
            // texts under its own type name rather than ErrorSmartDialogViewModel.
            Title = localization.TryGetText(GetType().Name, request.Title);
            Message = localization.TryGetText(GetType().Name, request.Message);
            // Details and Link are shown exactly as given, without localization.
            Details = request.Details;
            Link = request.Link;

            // With no caption supplied, the raw link doubles as its own caption; for example, a
            // null or empty LinkText with Link set displays the Link string itself.
            if (string.IsNullOrEmpty(request.LinkText))
                LinkText = Link;
            else
                LinkText = localization.TryGetText(GetType().Name, request.LinkText);

            // The base Prepare runs after the properties are filled, so they already hold the
            // request's values when it executes.
            base.Prepare(request);
        }

        protected override void CloseDialogAction()
        {
            OkAction();
        }

        private async void OkAction()
        {
            await FinishDialog(new DummyResponse());
        }

        /// <summary>
        /// Opens Link as set by Prepare; the dialog stays open afterwards, since no FinishDialog
        /// call follows.
        /// </summary>
        private void ShowLinkAction()
        {
            browserManager.OpenUrl(Link);
        }
    }
}
