/*
 * Handles three configuration actions, all working through the shared static AppParameters:
 * falling back to normal mode when the settings location cannot be reached, moving the current
 * script file to a chosen folder, and saving the configuration while the app shows a wait state.
 * The fallback closes the data file, resets the mode and folder, unloads the stores, tells the
 * user, and only then saves the configuration.
 */
using System;
using System.Threading.Tasks;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Extensions.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

// using Dratanor.ConnectionManager.Common.Interfaces.Core; (no part holds it; a namespace of this name would hide another one the file names)
// using Dratanor.ConnectionManager.Core.Common; (no part holds it; a namespace of this name would hide another one the file names)
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Core.ApplicationConfiguration.Models;
using Dratanor.ConnectionManager.Core.Constants;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.Utils;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.Managers.CacheData;
using Dratanor.ConnectionManager.Core.Managers.CachePasswords.AppPasswordManager;
using Dratanor.ConnectionManager.Core.Managers.CachePasswords.Models;
using Dratanor.ConnectionManager.Core.Managers.CachePasswords.Passwords;
using Dratanor.ConnectionManager.Core.Services;
using Dratanor.ConnectionManager.Core.Files;

namespace Dratanor.ConnectionManager.App.Core.Managers
{
    internal partial class ConfigurationManager : Dratanor.ConnectionManager.Core.Managers.IConfigurationManager
    {
        public async Task RemoveAppSettings(string appDataFolder)
        {
            // The data file is closed before the mode and folder change, so nothing stays open
            // against the previous location.
            await dataStorage.CloseDataFile().ConfigureAwait(false);
            AppParameters.ApplicationMode = ApplicationMode.Normal;
            AppParameters.AppDataFolder = appDataFolder;
            // The three stores are unloaded after the folder changes, so none of them keeps data
            // loaded from the unreachable location.
            localStorageService.Unload();
            passwordManager.Unload();
            appPasswordManager.Unload();
            // The dialog is awaited and its response ignored, so the configuration is saved only
            // after the notification finishes.
            await navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(
                new NotificationRequest(Resx.application_settings_file_location_inaccessible,
                                        AppParameters.AppDataFolder,
                                        Resx.application_settings_file_location_apply_normal_configuration_message,
                                        Resx.ok),
                                        cancellationToken: default).ConfigureAwait(false);
            await PersistConfiguration(false).ConfigureAwait(false);
        }

        public async Task<bool> SaveScriptFile(string saveScriptFullPath, string saveScriptDirectoryPath)
        {
            string errorMessage = null;
            try
            {
                // CreateDirectory does nothing if the folder already exists, so the move always
                // has a target directory.
                Directory.CreateDirectory(saveScriptDirectoryPath);
                // The move runs on the thread pool. File.Move throws if the destination file
                // exists, and that case reaches the general catch below.
                await Task.Run(() => File.Move(AppParameters.ScriptFile,
                                                saveScriptFullPath)).ConfigureAwait(false);
            }
            catch (UnauthorizedAccessException ex)
            {
                logger.LogError(ex, Resx.save_external_script_file_issue_with_permissions_error);
                errorMessage = Resx.permissions_do_not_allow_permissions_file_save;
            }
            catch (Exception ex)
            {
                // Both catches log the same message. Only the text shown to the user tells a
                // permission failure from any other one.
                logger.LogError(ex, Resx.save_external_script_file_issue_with_permissions_error);
                errorMessage = Resx.save_external_script_file_unknown_error;
            }
            if (errorMessage != null)
            {
                await dialogService.ShowErrorMessageToUser(errorMessages.GetErrorMessageText(errorMessage));
            }
            // A null errorMessage means the move succeeded, so the method returns true.
            return errorMessage == null;
        }

        public async Task UpdateApplicationMode()
        {
            // The using declaration keeps the wait state until the method ends, including when
            // saving throws.
            using var waitState = await AppWaitState.CreateWaitState(ApplicationConstants.ApplicationTimeout).ConfigureAwait(false);
            await PersistConfiguration().ConfigureAwait(false);
        }
    }

}
