/*
 * Runs a password prompt that unlocks an encrypted local storage file whose path arrives through
 * Prepare. StartCommand is enabled only while a password is entered, no load is running and login
 * is not locked. StartAction loads the storage on a worker thread and then forces validation,
 * which passes only if the storage reports itself loaded. On success the dialog finishes with
 * Result true. Failures clear the password box, and from the fourth failure on they start a
 * growing countdown before another try is allowed. Exit, create-new and a SigninCanceledMessage
 * all finish the dialog with Result false.
 */
using FluentValidation.Results;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.Messages;
using Dratanor.ConnectionManager.Core.Utils;
using Dratanor.ConnectionManager.LocalStorage;
using Dratanor.ConnectionManager.LocalStorage.Exceptions;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Security;
using System.Threading;
using System.Threading.Tasks;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels
{
    public class LoginLocalStorageDialogViewModel
        : DialogWithValidationViewModelBase<LoginLocalStorageDialogRequest, LoginLocalStorageDialogResponse>
    {
        //Listening for cancelation signal of clicking cancel button while delaying
        private CancellationTokenSource cancelPasswordDelay = new ();

        // dialog setup
        private string filePath;

        private string appName;

        /// <summary>
        /// Number of failed attempts so far; HandleWrongPasswordDelay reads it before adding one.
        /// </summary>
        private int tryCount;

        private bool isLoginDisabled;

        private readonly ILogger<LoginLocalStorageDialogViewModel> log;

        /// <summary>
        /// Set to 1 while a load or countdown is running and 0 otherwise; it is only touched
        /// through Interlocked calls.
        /// </summary>
        private volatile int loadingFlag;
        /// <summary>
        /// Error text saved from the first three failures; countdown messages reuse it and
        /// RestorePasswordState puts it back.
        /// </summary>
        private string originErrorMessage;
        private SecureString securePassword;

        private ILocalStorageFacade localStorage;
        /// <summary>
        /// Lockout length in milliseconds; it grows by 5000 per failure after the third and stops
        /// growing at 25000.
        /// </summary>
        private int delayBetweenPasswordEntering;
        private readonly MvxSubscriptionToken signinCanceledMessageToken;

        public LoginLocalStorageDialogViewModel(IMvxNavigationService navigationService,
                                                ILocalStorageFacade localStorage,
                                                ILocalization       localization,
                                                IValidation         validation,
                                                IAppWaitStateManager appWaitStateManager,
                                                ILoggerFactory     logProvider,
                                                IAppSettings appSettings,
                                                IMvxMessenger messenger)
            : base(navigationService, localization, validation, appWaitStateManager)
        {
            this.localStorage = localStorage;
            log = logProvider.CreateLogger<LoginLocalStorageDialogViewModel>();

            // In CLI mode there is no cancel button, so ExitAction asks for confirmation before it
            // closes the dialog.
            HasCancelButton = appSettings.ApplicationMode != ApplicationMode.CLI;
            this.appName = appSettings.AppName;

            ClearPasswordBoxInteraction = new MvxInteraction();

            // commands
            StartCommand = new MvxCommand(StartAction, CanStart);
            ExitCommand = new MvxCommand(ExitAction);
            UpdateSecurePasswordCommand = new MvxCommand<SecureString>(UpdateSecurePasswordAction);
            CreateNewLocalStorageCommand = new MvxCommand(CreateNewLocalStorageAction);

            //Receiver for signin canceled message
            this.signinCanceledMessageToken = messenger.SubscribeOnMainThread<SigninCanceledMessage>(SigninCanceledAction);
        }

        public IMvxCommand StartCommand { get; private set; }

        public IMvxCommand UpdateSecurePasswordCommand { get; private set; }

        public IMvxCommand ExitCommand { get; private set; }

        public IMvxCommand CreateNewLocalStorageCommand { get; private set; }

        public MvxInteraction ClearPasswordBoxInteraction { get; private set; }

        public bool HasCancelButton { get; private set; }

        public bool IsLoginDisabled
        {
            get => isLoginDisabled;
            set
            {
                isLoginDisabled = value;
                RaisePropertyChanged(nameof(IsLoginDisabled));
            }
        }

        public string Password
        {
            // The getter yields an empty string rather than the stored value; the setter converts
            // incoming text into SecurePassword.
            get => "";
            set => SecurePassword = value.ToSecureString();
        }

        public SecureString SecurePassword
        {
            get => securePassword;
            set
            {
                securePassword = value;
                RaisePropertyChanged(nameof(SecurePassword));
            }
        }

        private void UpdateSecurePasswordAction(SecureString securePassword)
        {
            SecurePassword = securePassword;
        }

        public bool CanStart()
        {
            // CompareExchange with equal values is used as an atomic read of loadingFlag.
            return SecurePassword?.Length > 0
                       && (Interlocked.CompareExchange(ref loadingFlag, 0, 0) != 1)
                       && !IsLoginDisabled;
        }

        private async void StartAction()
        {
            // prevent any subsequent call: CanStart and RaiseCanExecuteChanged are not atomic
            if (Interlocked.CompareExchange(ref loadingFlag, 1, 0) == 1) return;

            UpdateCommands();
            await LoadLocalStorage();
            // Validation reads the storage's loaded state, so a failed load that LoadLocalStorage
            // only logged shows up here as HasErrors.
            ForseValidation();

            if (!HasErrors)
            {
                await FinishDialog(new LoginLocalStorageDialogResponse { Result = true, NeedCreateLocalStorage = false });
                return;
            }

            // need to handle error
            ClearPasswordBoxInteraction.Raise();

            // Example: the fourth failure gives a 5000 ms delay, which is shown as 5, 4, 3, 2, 1
            // seconds. Later failures give 10000, 15000, 20000, then 25000 each time.
            if (HandleWrongPasswordDelay(ref delayBetweenPasswordEntering))
            {
                try
                {
                    var delay = delayBetweenPasswordEntering;
                    while (delay > 0)
                    {
                        ErrorMessage = string.Format(TextSource.GetText("Dialog_WaitingMessage"), originErrorMessage, delay / 1000);
                        // The token is cancelled by ExitAction or CreateNewLocalStorageAction, and
                        // either one then finishes the dialog.
                        await Task.Delay(1000, cancelPasswordDelay.Token);
                        delay -= 1000;
                    }
                }
                catch (OperationCanceledException)
                {
                    // The dialog is closing, so loadingFlag and the lockout are left as they are.
                    return;
                }

                // Clearing the flag before RestorePasswordState lets its UpdateCommands re-enable
                // StartCommand.
                Interlocked.CompareExchange(ref loadingFlag, 0, 1);
                RestorePasswordState();
            }
            else
            {
                // No lockout was needed, so the flag is cleared at once; the cleared password box
                // keeps Start disabled until new input arrives.
                Interlocked.CompareExchange(ref loadingFlag, 0, 1);
            }
        }

        /// <summary>
        /// Update delay between wrong password entering attempts.
        /// </summary>
        /// <param name="delay">milliseconds</param>
        private bool HandleWrongPasswordDelay(ref int delay)
        {
            var result = false;

            // The first three failures (tryCount 0, 1, 2) only save the message; the lockout
            // starts when tryCount is 3.
            if (tryCount > 2)
            {
                if (delay < 25000)
                {
                    delay += 5000;
                }

                IsLoginDisabled = true;
                result = true;
            }
            else
            {
                originErrorMessage = ErrorMessage;
            }

            tryCount++;

            return result;
        }

        private void RestorePasswordState()
        {
            IsLoginDisabled = false;
            ErrorMessage = originErrorMessage;
            UpdateCommands();
        }

        private async void ExitAction()
        {
            if (!HasCancelButton)
            {
                // A false response keeps the dialog open.
                var notificationResponse = await navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(new ConfirmationRequest("exit_application_message", appName));
                if (!(bool)notificationResponse)
                    return;
            }

            //Cancel delay if it is currently going
            cancelPasswordDelay.Cancel();
            await FinishDialog(new LoginLocalStorageDialogResponse { Result = false, NeedCreateLocalStorage = false });
        }

        public override void Prepare(LoginLocalStorageDialogRequest request)
        {
            base.Prepare(request);

            // The path must be set here before StartAction runs, because LoadLocalStorage passes
            // it to LoadEncrypted.
            this.filePath = request.FileName;
        }

        private async Task LoadLocalStorage()
        {
            try
            {
                // Task.Run moves the load off the calling thread, so the UI stays responsive while
                // the file is decrypted.
                await Task.Run(async () => await localStorage.LoadEncrypted(filePath, SecurePassword));
            }
            catch(InvalidStorageFileOrPasswordException exception)
            {
                // A wrong password or bad file is expected input and is logged as information.
                // Neither catch rethrows, and the outcome is judged later through
                // IsLocalStorageLoaded.
                this.log.LogInformation(exception.Message);
            }
            catch(Exception exception)
            {
                this.log.LogError(exception, "Unhandled exception in LoadLocalStorage");
            }
        }

        private async void CreateNewLocalStorageAction()
        {
            // The new storage is only requested after the user confirms; declining leaves the
            // dialog and any running countdown untouched.
            var notificationResponse = await navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(new ConfirmationRequest("create_new_storage_message"));
            if (!(bool)notificationResponse)
            {
                return;
            }

            //Cancel delay if it is currently going
            cancelPasswordDelay.Cancel();
            await FinishDialog(new LoginLocalStorageDialogResponse { Result = false, NeedCreateLocalStorage = true });

            return;
        }

        protected override ValidationResult ValidateModel(IValidation validation)
        {
            // The failure is attached to Password, so the error is tied to the password field.
            return localStorage.IsLocalStorageLoaded
                ? new ValidationResult()
                : new ValidationResult(new List<ValidationFailure>
                {
                    new ValidationFailure(nameof(Password), TextSource.GetText("Dialog_IncorrectPassword"))
                });
        }

        protected override void UpdateCommands()
        {
            base.UpdateCommands();

            StartCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Every property change refreshes command state, so CanStart is re-evaluated whenever
        /// SecurePassword or IsLoginDisabled changes.
        /// </summary>
        protected override MvxInpcInterceptionResult InterceptRaisePropertyChanged(System.ComponentModel.PropertyChangedEventArgs changedArgs)
        {
            UpdateCommands();

            return MvxInpcInterceptionResult.AllowRaisePropertyChanged;
        }

        protected override void CloseDialogAction()
        {
            // Closing through the base class takes the same path as the exit button, including the
            // CLI confirmation.
            ExitAction();
        }


        private async void SigninCanceledAction(SigninCanceledMessage obj)
        {
            // A SigninCanceledMessage arrives on the main thread and closes the dialog without
            // asking for confirmation.
            await FinishDialog(new LoginLocalStorageDialogResponse { Result = false, NeedCreateLocalStorage = false });
        }
    }
}
