using Dratanor.ConnectionManager.Common.Config;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Extensions;
using Dratanor.ConnectionManager.Common.Helpers;
// using Dratanor.ConnectionManager.Common.HttpServices.SecretServer.V2.Secrets; (no part holds it; a namespace of this name would hide another one the file names)
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Messages;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
// using Dratanor.ConnectionManager.Core.ExternalStorage; (no part holds it; a namespace of this name would hide another one the file names)
using Dratanor.ConnectionManager.Core.Handlers;
using Dratanor.ConnectionManager.Core.Interfaces;
using Dratanor.ConnectionManager.Core.Messages;
using Dratanor.ConnectionManager.Core.Services.AppWindowManagement;
// using Dratanor.ConnectionManager.Core.Settings; (no part holds it; a namespace of this name would hide another one or a type the file names)
using Dratanor.ConnectionManager.Core.SyncManagers;
using Dratanor.ConnectionManager.Core.Utils;
using Dratanor.ConnectionManager.Core.Utils.Extensions;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Localization;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Dratanor.ConnectionManager.Core.ViewModels;

/// <summary>
/// View model for the repository explorer
/// </summary>
public sealed partial class RepositoriesViewModel : ViewModelBase<DummyRequest>
{
    #region Interactions

    private void ApplicationRefreshHandler(object sender, ApplicationRefreshDataRequest request)
    {
        log.LogDebug($"[{nameof(RepositoriesViewModel)}] Application refresh event received for popup matching {request.AppUri}");
        // Discarding the task lets the handler return to the sender at once; the sender never sees
        // the refresh's outcome or exceptions.
        _ = Task.Run(async () => await RunBackgroundTask(async() => await OnExternalRefreshCall(request)));
    }

    private void ApplicationRemoveHandler(object sender, ApplicationRemoveDataRequest request)
    {
        log.LogDebug($"[{nameof(RepositoriesViewModel)}] Application remove event received for popup matching {request.AppUri}");
        // Same pattern as the refresh handler: the removal runs on the thread pool and the sender
        // does not wait for it.
        _ = Task.Run(async () => await RunBackgroundTask(async() => await OnExternalRemoveCall(request)));
    }

    #endregion

    #region Action handler

    /// <summary>
    /// Handles AddScript action published by the view.
    /// </summary>
    async void AddScriptActionHandler()
    {
        // A new script starts from the PowerShell platform's default file extension and template.
        var script = new PowerShellSecret
        {
            FileExtension = appConfig.SettingsByPlatform[RemotePlatform.PowerShell].DefaultNewFileExtension,
            Script = appConfig.SettingsByPlatform[RemotePlatform.PowerShell].DefaultScriptTemplate
        };

        await CreateSecret(script);
    }

    /// <summary>
    /// Handles AddCommand action published by the view.
    /// </summary>
    async void AddCommandActionHandler()
    {
        var secret = new SshSecret();
        await CreateSecret(secret);
    }

    /// <summary>
    /// Opens the secrets of the selected folder as an SSH group.
    /// </summary>
    async void OpenSshGroupAction()
    {
        // This is async void, so an escaping exception would have no caller to catch it. Every
        // failure is handled here.
        try
        {
        if (selectedNode.Entity is SecretFolder folder)
        {
            var secrets = await ContentManager.GetSecretsInFolder(folder).ConfigureAwait(false);

            // An empty folder opens no group. The user gets a notification instead.
            if (secrets.Count == 0)
            {
                await navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(
                    new NotificationRequest("no_connections_message", null, null, null, "ok_button", null, null, default, null, null)).ConfigureAwait(false);
                return;
            }

            await secretGroupManager.OpenSshGroup(secrets, folder.Name);
        }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            // The user sees only the message text, while the full exception goes to the log.
            await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
            log.LogError("Unhandled exception in OpenSshGroupAction: {Ex}", ex);
        }
    }

    /// <summary>
    /// Handles DeleteFolder action published by the view.
    /// </summary>
    async void DeleteFolderAction()
    {
        // Cancellation is swallowed silently below, since it is not treated as an error to show
        // the user.
        try
        {
            var selectedNodeAsFolderVm = selectedNode as FolderViewModel;

            var model = repositoriesIndex[selectedNodeAsFolderVm.RepositoryId];

            await ContentManager.DeleteItems(new[] { selectedNodeAsFolderVm.SecretFolder });

            // The wait state lasts until the method exits, including on exceptions. It covers only
            // the tree update, not the delete call above.
            using var scopedWaitState = await AppWaitState.CreateWaitState(appWaitStateManager);

            // The parent is captured before the model update so it is still known after the folder
            // leaves the tree.
            var selectedNodeParentVm = model.GetParentViewModel(selectedNodeAsFolderVm);

            model.UpdateModelByDeletingFolder(selectedNodeAsFolderVm);

            // A folder with no parent view model sits at the top level, so selection falls back to
            // the repository node itself.
            if (selectedNodeParentVm != null)
            {
                SelectViewModelInTree(selectedNodeParentVm);
                await SelectNode(selectedNodeParentVm);
            }
            else
            {
                SelectViewModelInTree(model);
                await SelectNode(model);
            }

            UpdateCommands();
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
            log.LogError("Unhandled exception in DeleteFolderAction: {Ex}", ex);
        }
    }

    /// <summary>
    /// Handles EditFolder action published by the view.
    /// </summary>
    async void EditFolderAction()
    {
        try
        {
            var selectedNodeAsFolderVm = selectedNode as FolderViewModel;

            var model = repositoriesIndex[selectedNodeAsFolderVm.RepositoryId];

            var folder = await ContentManager.EditFolder(selectedNodeAsFolderVm.SecretFolder);

            using var scopedWaitState = await AppWaitState.CreateWaitState(appWaitStateManager);

            FolderViewModel updatedFolderViewModel = null;
            
            // The lookup runs on the thread pool. Its result is written to the captured local and
            // only read after this await completes.
            await Task.Run(async () =>
            {
                updatedFolderViewModel = await model.GetFolderFormRepository(folder.Id);
            });

            // update folder viewmodel model containing the folder
            model.UpdateModelByUpdatingFolder(selectedNodeAsFolderVm, updatedFolderViewModel);

            SelectViewModelInTree(updatedFolderViewModel);
            await SelectNode(updatedFolderViewModel, expand: true);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
            log.LogError("Unhandled exception in EditFolderAction: {Ex}", ex);
        }
    }

    /// <summary>
    /// Handles ExplorerFolderCreatedMessage message sent by the folder actions against secret server and files.
    /// </summary>
    /// <param name="message"></param>
    async void ExplorerFolderCreatedMessageHandler(ExplorerFolderCreatedMessage message)
    {
        // Both the repository and the folder are resolved from the ids in the message, not from
        // the current selection.
        try
        {
            // select repository from message
            var repositoryViewModel = repositoriesIndex[message.RepositoryId];

            var parentFolder = await repositoryViewModel.GetFolderFormRepository(message.FolderId);

            // add folder viewmodel
            repositoryViewModel.UpdateModelByAddingFolder(parentFolder);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
        }
    }

    /// <summary>
    /// Handles ExplorerFolderRefreshedMessage message sent by the folder actions against secret server and files.
    /// </summary>
    /// <param name="message"></param>
    async void ExplorerFolderRefreshedMessageHandler(ExplorerFolderRefreshedMessage message)
    {
        try
        {
            // select repository from message
            var repositoryViewModel = repositoriesIndex[message.RepositoryId];

            var parentFolder = await repositoryViewModel.GetFolderFormRepository(message.FolderId);

            var viewModelContainingSecret = GetViewModelByEntityId(message.SecretId, message.RepositoryId);

            // The bound is re-read on every pass, and a null container gives zero iterations.
            // There is no break, so every child whose Id matches is refreshed.
            for (var i = 0; i < (viewModelContainingSecret?.Children.Count ?? 0); i++)
            {
                if (viewModelContainingSecret.Children[i].Entity.Id == message.SecretId)
                {
                    // The parent folder fetched above is handed to each matching child's refresh.
                    await viewModelContainingSecret.Children[i].Model.RefreshSecretContent(parentFolder, message.SecretId);
                }
            }
        }
        catch (OperationCanceledException)
        {
            log.LogDebug("Operation cancelled by the user");
        }
        catch (Exception ex)
        {
            await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
        }
    }

    /// <summary>
    /// Handles CutRepositoryItem action published by the command.
    /// </summary>
    async void CutRepositoryItemAction()
    {
        // Only the first element of the bulk-command tuple is passed to the cut.
        await copyPasteManager.Cut(GetItemsForBulkCommand().Item1);
    }

    #endregion
}
