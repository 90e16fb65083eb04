using System;
using System.Diagnostics;
using System.Reflection;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels
{
    public class AboutDialogViewModel : DialogViewModelBase<string, BoolDialogResponse>
    {
        public AboutDialogViewModel(IMvxNavigationService navigationService, ILocalization localization,
            IAppWaitStateManager appWaitStateManager) 
            : base(navigationService, localization, appWaitStateManager)
        {
            // The bool comes from the view's command parameter and becomes the response flag.
            ExitCommand = new MvxCommand<bool>(ExitAction);
        }

        public string Title
        {
            get { return this.TextSource.GetText("TextBlock_Title"); }
        }

        public IMvxCommand ExitCommand { get; private set; }

        public string Copyright
        {
            get
            {
                // Reads the file version resource of the executing assembly each time the property
                // is read.
                var versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                var copyrightTemplate = localization.GetText(this.GetType().Name, "TextBlock_Copyright");
                // The localized template's format placeholder receives the assembly's
                // LegalCopyright string.
                return string.Format(copyrightTemplate, versionInfo.LegalCopyright);
            }
        }

        protected override void CloseDialogAction()
        {
            // Closing the window never requests an application exit.
            this.ExitAction(false);
        }

        /// <summary>
        /// Exit Action
        /// </summary>
        private async void ExitAction(bool needAppExit)
        {
            await this.FinishDialog(new BoolDialogResponse(needAppExit));
        }
    }
}
