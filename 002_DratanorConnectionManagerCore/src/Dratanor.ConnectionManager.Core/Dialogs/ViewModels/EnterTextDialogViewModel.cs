/*
 * Prompts for one line of text, with the caption, label and OK-button text supplied by the
 * request. Each change to Text goes through InterceptRaisePropertyChanged, which refreshes whether
 * Save is enabled. Save returns Result true with the text, while Cancel or closing the window
 * returns Result false with no text. Model validation always passes, so the only gate on saving is
 * that Text is non-empty.
 */
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;
using FluentValidation.Results;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.ComponentModel;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels
{
    public class EnterTextDialogViewModel : DialogWithValidationViewModelBase<EnterTextRequest, EnterTextResponse>
    {
        private string text;

        public EnterTextDialogViewModel(IMvxNavigationService navigationService,
                                 ILocalization localization,
                                 IValidation validation, IAppWaitStateManager appWaitStateManager) : base(navigationService,  localization, validation, appWaitStateManager)
        {
            SaveCommand = new MvxCommand(SaveAction, CanSave);
            CancelCommand = new MvxCommand(CancelAction);
        }

        public IMvxCommand SaveCommand { get; set; }
        public IMvxCommand CancelCommand { get; set; }
        public string CaptionText { get; set; }
        public string LabelText { get; set; }
        public string OkButtonText { get; set; }
        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                // The equality guard skips the notification, and with it the command refresh, when
                // the value has not changed.
                if (text != value)
                {
                    text = value;
                    RaisePropertyChanged(nameof(Text));
                } 
            }
        }
        public override void Prepare(EnterTextRequest request)
        {
            // The parameterless base overload is called, so the request itself is not passed on.
            base.Prepare();
            CaptionText = request.CaptionText;
            LabelText = request.LabelText;
            OkButtonText = request.OkButtonText;
        }
        protected override void CloseDialogAction()
        {
            CancelAction();
        }

        /// <summary>
        /// An empty FluentValidation result has no failures, so IsValid is true and validation
        /// never blocks Save.
        /// </summary>
        protected override ValidationResult ValidateModel(IValidation validation)
        {
            return new ValidationResult();
        }

        protected override void UpdateCommands()
        {
            base.UpdateCommands();
            SaveCommand.RaiseCanExecuteChanged();
        }
        protected override MvxInpcInterceptionResult InterceptRaisePropertyChanged(PropertyChangedEventArgs changedArgs)
        {
            UpdateCommands();
            // NotIntercepted lets the change notification go ahead normally after the commands are
            // refreshed.
            return MvxInpcInterceptionResult.NotIntercepted;
        }

        private async void SaveAction()
        {
            await FinishDialog(new EnterTextResponse() { Result = true, Text = Text });
        }

        private async void CancelAction()
        {
            await FinishDialog(new EnterTextResponse() { Result = false });
        }

        private bool CanSave()
        {
            // Whitespace counts as text, so a single space enables Save.
            return !string.IsNullOrEmpty(Text);
        }
    }
}
