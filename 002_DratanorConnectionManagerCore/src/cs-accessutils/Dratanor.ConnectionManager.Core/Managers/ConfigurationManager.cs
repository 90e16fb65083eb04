/*
 * Lets the user choose where configuration data lives and asks for confirmation when a
 * configuration file already exists or can't be loaded. SelectWorkingMode shows the location
 * dialog, makes sure the chosen folder exists, and then takes one of three paths depending on the
 * folder and the copy choice. The three Confirm methods each open the same notification dialog
 * with different texts and button labels, and turn the pressed button into booleans for their
 * caller.
 */
using AutoMapper;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Tools;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.Extensions;
using Dratanor.ConnectionManager.Core.Models;
using Dratanor.ConnectionManager.Core.Tools;
using Dratanor.ConnectionManager.Core.Utils;
using Dratanor.ConnectionManager.ExternalStorage.Helpers;
using Dratanor.ConnectionManager.ExternalStorage.Tools;
using Dratanor.ConnectionManager.LocalStorage.Context;
using Dratanor.ConnectionManager.LocalStorage.Helpers;
using Dratanor.ConnectionManager.LocalStorage.Models;
using Dratanor.ConnectionManager.LocalStorage.Repositories;
using Dratanor.ConnectionManager.LocalStorage.Repositories.Interfaces;
using Dratanor.ConnectionManager.LocalStorage.Utils;
using Dratanor.ConnectionManager.SecureStrings;
// using Dratanor.ConnectionManager.WebPasswords.Common.Constants; (no part holds it; a namespace of this name would hide another one or a type the file names)
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.Exceptions;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Dratanor.ConnectionManager.Core.Managers;

internal partial class ConfigurationManager : IConfigurationManager
{
    private async Task SelectWorkingMode()
    {
        // ConfigureAwait(false) lets the rest of the method, including the later dialogs and file
        // work, continue on a thread other than the caller's.
        SelectApplicationModeResponse startNewConfigurationFlowResponse = await _navigationService.Navigate<SelectUserDataLocationDialogViewModel, DummyRequest, SelectApplicationModeResponse>(new DummyRequest()).ConfigureAwait(false);

        // When Result is false the method returns without creating folders or changing
        // configuration.
        if (startNewConfigurationFlowResponse.Result)
        {
            // The wait state lasts until the end of this block, so it covers the folder creation
            // and whichever path is taken below.
            using var waitState = await AppWaitState.CreateWaitState(_appWaitStateManager);
            // The folder is created before branching, so all three paths can rely on it existing.
            if (!Directory.Exists(startNewConfigurationFlowResponse.DataFolder))
            {
                Directory.CreateDirectory(startNewConfigurationFlowResponse.DataFolder);
            }
            // The comparison ignores case but doesn't normalise paths, so "C:\Data" matches
            // "c:\data" but not "C:\Data\". When the chosen folder is the current one, the Copy
            // flag is not consulted.
            if (string.Equals(startNewConfigurationFlowResponse.DataFolder, _appSettings.AppDataFolder, StringComparison.OrdinalIgnoreCase))
            {
                await ShowChangeDataLocationConfirmation(startNewConfigurationFlowResponse.DataFolder);
            }
            else if (startNewConfigurationFlowResponse.Copy)
            {
                await UpdateConfigurationFileAndInitConfiguration(startNewConfigurationFlowResponse.DataFolder);
            }
            else
            {
                await CreateNewConfigurationFileAndInitConfiguration(startNewConfigurationFlowResponse.DataFolder);
            }
        }
    }

    /// <summary>
    /// Returns true for any response without the cancel flag. Only confirm and cancel labels are
    /// given, because AlternateButtonName is null.
    /// </summary>
    private async Task<bool> ConfirmRecreateNewConfigurationFile(string messageArgument)
    {
        var response = await _navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(
             new NotificationRequest
             {
                 Title = LocalizationKeysConstants.UiMessageUnableToLoadDatabase,
                 Argument = messageArgument,
                 Message = LocalizationKeysConstants.UiParagraphConnectionManagerStoreDictionariesEncryptedOnCurrentMachineUser,
                 Info = LocalizationKeysConstants.UiActionInfoRecreateDatabase,
                 ConfirmButtonName = LocalizationKeysConstants.UiLabelRecreateDatabase,
                 CancelButtonName = LocalizationKeysConstants.UiLabelCancel,
                 AlternateButtonName = null,
             });

        return !response.CancelButtonSelected;
    }

    /// <summary>
    /// The first value is true when the user chose to overwrite the current data. The second is
    /// true when they chose to use the shared file. Both are false on cancel.
    /// </summary>
    private async Task<(bool, bool)> ConfirmFoundUserConfigurationFile(string messageArgument)
    {
        var response = await _navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(
            new NotificationRequest
            {
                Title = LocalizationKeysConstants.UiMessageSharedDataDetectedDo,
                Argument = messageArgument,
                Message = LocalizationKeysConstants.UiParagraphConnectionManagerStoreDictionariesEncryptedOnCurrentMachineUser,
                Info = LocalizationKeysConstants.UiActionInfoUserConfigurationFileFound,
                ConfirmButtonName = LocalizationKeysConstants.UiLabelContinueAndOverwriteCurrentData,
                CancelButtonName = LocalizationKeysConstants.UiLabelCancel,
                AlternateButtonName = LocalizationKeysConstants.UiLabelUseSharedDataFile,
            });

        return (response.ConfirmButtonSelected, response.AlternateButtonSelected);
    }

    /// <summary>
    /// Unlike ConfirmFoundUserConfigurationFile, the tuple is built as (alternate, confirm). The
    /// first value is true for "overwrite current data", which is the alternate button here. The
    /// second is true for "overwrite shared data", which is the confirm button.
    /// </summary>
    private async Task<(bool, bool)> ConfirmFoundSharedConfigurationFile(string messageArgument)
    {
        var response = await _navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(
             new NotificationRequest
             {
                 Title = LocalizationKeysConstants.UiMessageSharedDataDetectedDo,
                 Argument = messageArgument,
                 Message = LocalizationKeysConstants.UiParagraphConnectionManagerStoreDictionariesEncryptedOnCurrentMachineUser,
                 Info = LocalizationKeysConstants.UiActionInfoSharedConfigurationFileFound,
                 ConfirmButtonName = LocalizationKeysConstants.UiLabelContinueAndOverwriteSharedData,
                 CancelButtonName = LocalizationKeysConstants.UiLabelCancel,
                 AlternateButtonName = LocalizationKeysConstants.UiLabelContinueAndOverwriteCurrentData,
             });

        return (response.AlternateButtonSelected, response.ConfirmButtonSelected);
    }
}
