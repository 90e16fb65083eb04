/*
 * Shows a web-browser error dialog through MvvmCross navigation and turns the dialog's reply into
 * a plain result for callers. The caller's strings go into a request, navigation to the dialog
 * view model is awaited, and the two flags of its response are copied into a
 * WebBrowserErrorResult.
 */
#nullable enable

using System.Threading.Tasks;

using Dratanor.ConnectionManager.Common;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;

using MvvmCross.Navigation;

namespace Dratanor.ConnectionManager.Core
{
    internal class LauncherDialogsProvider : ILauncherDialogsProvider
    {
        private readonly IMvxNavigationService navigationService;

        public LauncherDialogsProvider(IMvxNavigationService navigationService)
        {
            this.navigationService = navigationService;
        }

        /// <summary>
        /// The body argument becomes the request's Message.
        /// </summary>
        public async Task<WebBrowserErrorResult> ShowWebBrowserErrorDialog(string title, string body, string link,
            string linktext)
        {
            var request = new WebBrowserErrorRequest()
            {
                Title = title,
                Message = body,
                Link = link,
                LinkText = linktext
            };

            // Because of ConfigureAwait(false), the code after the await may run off the calling
            // context.
            var result = await this.navigationService
                .Navigate<WebBrowserErrorDialogViewModel, WebBrowserErrorRequest, WebBrowserErrorResponse>(request)
                .ConfigureAwait(false);
            // The response field DoNoShowAgain is mapped onto DoNotShowAgain.
            return new WebBrowserErrorResult
            {
                DoNotShowAgain = result.DoNoShowAgain,
                Continue = result.Continue
            };
        }
    }
}
