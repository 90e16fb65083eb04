/*
 * Starts the configuration manager once and takes the app's local storage out of encrypted mode
 * through a chain of dialogs. Init loads user settings and starts the external launcher manager.
 * It then calls UnlockConfiguration when the application mode is anything other than Locked.
 * UnlockConfiguration asks for confirmation, offers a backup export, confirms a restart, then
 * switches storage to unencrypted and records the Insecure mode. A declined step or a failed
 * backup ends the flow before storage is switched.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Extensions;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Services;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
// using Dratanor.ConnectionManager.Core.Encryption.Models; (no part holds it; a namespace of this name would hide another one or a type the file names)
// using Dratanor.ConnectionManager.Core.Encryption.Services; (no part holds it; a namespace of this name would hide another one the file names)
using Dratanor.ConnectionManager.Core.Operations.Local.Commands;
using Dratanor.ConnectionManager.Core.ServicesInterfaces;
using Dratanor.ConnectionManager.Core.Utils;
using Dratanor.ConnectionManager.Core.ViewModels;
using Dratanor.ConnectionManager.LocalStorage;
using Dratanor.ConnectionManager.LocalStorage.Models;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.Plugin.JsonLocalization;

namespace Dratanor.ConnectionManager.Core.Managers
{
    internal partial class ConfigurationManager : IConfigurationManager
    {
        public async Task Init()
        {
            // The exchange sets the flag to 1 and returns its prior value, so only the first
            // caller continues; later or concurrent calls return at once, even while the first
            // call is still running or after it fails.
            if (Interlocked.CompareExchange(ref _isInitialized, 1, 0) == 1)
            {
                return;
            }

            await LoadUserSettings().ConfigureAwait(false);
            Mvx.IoCProvider.Resolve<IExternalLauncherManager>().Start();

            // Settings are loaded first because the mode is read from them; in Locked mode the
            // unlock flow is not started here.
            if (_appSettings.ApplicationMode != ApplicationMode.Locked)
            {
                await UnlockConfiguration().ConfigureAwait(false);
            }
        }

        public async Task UnlockConfiguration(bool isRequestedByUser = false)
        {
            // The flag tells the dialog whether the user started the unlock rather than Init.
            BoolDialogResponse response =
                await _navigationService.Navigate<DisableEncryptedModeDialogViewModel, DisableEncryptedModeRequest,
                    BoolDialogResponse>(new DisableEncryptedModeRequest
                {
                    IsRequestedByUser = isRequestedByUser
                });

            // A null response is not treated as a refusal; only an explicit false stops the flow.
            if (response != null && !response.Response)
            {
                return;
            }

            BackupLocalConnectionsResponse backupResponse = await _navigationService.Navigate<BackupLocalConnectionsDialogViewModel, DummyRequest, BackupLocalConnectionsResponse>(new DummyRequest());
            // When Result is false the method ends silently with storage unchanged.
            if (backupResponse.Result)
            {
                if (!backupResponse.ContinueWithoutBackup)
                {
                    try
                    {
	                    // The wait state is disposed whether the export completes or throws.
	                    using (await AppWaitState.CreateWaitState(_appWaitStateManager))
	                    {
							ExportOptions exportOptions = new ExportOptions
							{
								ExportPassword = backupResponse.IsExportPasswords
							};
							await _exportImportLocalStorage.Export(backupResponse.BackupFile, (SecretRepositoryEntity)null, exportOptions);
						}
                    }
                    catch (Exception e)
                    {
						// The switch is abandoned after a failed backup, so storage stays
						// encrypted and the user sees the exception message.
						await _errorProcessingManager.ShowErrorMessageToUser(e.Message);
						_logger.LogError(e, "Unable to make a backup");
                        return;
                    }
                }
                
                NotificationResponse messageResponse = await _navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(new NotificationRequest(AppConstants.Texts.APPLICATION_WILL_BE_RESTARTED, null, AppConstants.Texts.CONTINUE_MESSAGE, AppConstants.Texts.CLOSE_BUTTON, AppConstants.Texts.CONTINUE_BUTTON, AppConstants.Texts.CANCEL_BUTTON));
                // Cancelling here exits after any backup file has already been written, leaving
                // storage encrypted.
                if (!messageResponse)
                {
                    return;
                }

                // Storage is switched before the mode is changed, so an exception from the switch
                // leaves ApplicationMode as it was.
                await _localStorageFacade.SwitchToUnencrypted().ConfigureAwait(false);
                _appSettings.ApplicationMode = ApplicationMode.Insecure;
                
                await _navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(new NotificationRequest(AppConstants.Texts.APPLICATION_HAS_BEEN_RESTARTED, null, AppConstants.Texts.OK_MESSAGE, null, AppConstants.Texts.OK_BUTTON));
            }
        }
    }
}
