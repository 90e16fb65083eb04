/*
 * View model for a training tip dialog whose texts come from localization keys in the request.
 * Confirming and closing share one path, and both return a response that carries the user's
 * do-not-show-again choice.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels
{
    public class TrainingDialogViewModel : DialogViewModelBase<TrainingRequest, TrainingResponse>, ISessionDialogViewModel
    {
        #region Constructor

        public TrainingDialogViewModel(IMvxNavigationService navigationService, ILocalization localization,
            IAppWaitStateManager appWaitStateManager) : base(navigationService, localization, appWaitStateManager)
        {
            // Confirm reuses the close action, so both produce the same response.
            ConfirmCommand = new MvxCommand(CloseDialogAction);
        }

        #endregion
       
        #region Public bindable properties

        public bool ShowInfo { get; set; }

        public string Tag { get; set; }

        public string TipText { get; set; }

        public string Link { get; set; }

        public string Title { get; set; }

        public string Message { get; set; }

        public bool DoNotShowMore { get; set; }

        #endregion

        #region Public commands

        public IMvxCommand ConfirmCommand { get; private set; }

        #endregion

        public override void Prepare(TrainingRequest request)
        {
            base.Prepare(request);
            Title = TextSource.GetText(request.Title);
            Message = TextSource.GetText(request.Message);
            // Without a tip key, TipText stays null and is not looked up.
            if (request.TipText != null)
            {
                TipText = TextSource.GetText(request.TipText);
            }           
            // Link and Tag are copied as given, not localized.
            Link = request.Link;
            Tag = request.Tag;
        }

        #region Completion



        /// <summary>
        /// Reports DoNotShowMore as the view has set it at the moment the dialog finishes.
        /// </summary>
        protected override void CloseDialogAction()
        {
            FinishDialog(new TrainingResponse { DoNoShowAgain = DoNotShowMore });
        }
        #endregion
       
    }
}
