/*
 * Holds the tree actions of the repositories view for opening every connection in a folder,
 * creating folders and secrets under the selected node, and copying the selection. Each action
 * reads the shared selectedNode to decide where to work: a repository node places new items at its
 * root, and a folder node places them inside that folder, with its repository looked up by id.
 * Content changes go through ContentManager, and the tree is then updated, expanded or reselected.
 * Each action except copy ignores cancellation and otherwise shows the exception message to the
 * user and logs it.
 */
using AutoMapper;
using Dratanor.ConnectionManager.Common.Abstractions;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Constants.Plugin;
using Dratanor.ConnectionManager.Common.Contexts;
using Dratanor.ConnectionManager.Common.Exceptions;
using Dratanor.ConnectionManager.Common.Extensions;
using Dratanor.ConnectionManager.Common.Helpers;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Types;
// using Dratanor.ConnectionManager.Core.Common.Abstractions; (no part holds it; a namespace of this name would hide another one the file names)
using Dratanor.ConnectionManager.Core.Controls.Bar;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.Exceptions;
using Dratanor.ConnectionManager.Core.Extensions;
using Dratanor.ConnectionManager.Core.Requests;
// using Dratanor.ConnectionManager.Core.ViewModels.Interactions; (no part holds it; a namespace of this name would hide another one the file names)
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using Dratanor.ConnectionManager.Core.ViewModels.Results;
// using Dratanor.ConnectionManager.Core.ViewModels.Secrets; (no part holds it; a namespace of this name would hide another one or a type the file names)
using Dratanor.ConnectionManager.Export;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Dratanor.ConnectionManager.Core.Utils;
using Dratanor.ConnectionManager.Export.Models;
using MvvmCross.ViewModels;
using Dratanor.ConnectionManager.Core.LoginWizard.Abstractions;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Core.Validators;

namespace Dratanor.ConnectionManager.Core.ViewModels;

public sealed partial class RepositoriesViewModel : ViewModelBase<DummyRequest>
{
    #region Actions
    
    /// <summary>
    /// Connects to each secret in the selected folder. The confirmation dialog shows only when
    /// there are two or more secrets: one secret connects at once, and none shows a notice.
    /// </summary>
    private async void ExpandAllAction()
    {
        try
        {
        // The wait state is disposed when the using block ends, whether connecting finished or the
        // timeout came first.
        using (await AppWaitState.CreateWaitState(appWaitStateManager))
        {
            var items = new List<Secret>();

            // Only a folder node contributes secrets, so with a repository selected the list stays
            // empty and the notice is shown.
            var selectedFolder = selectedNode.Entity as SecretFolder;

            if (selectedFolder != null)
                items.AddRange(await ContentManager.GetSecretsInFolder(selectedFolder));

            if (items.Count == 0)
            {
                var notificationRequest = new NotificationRequest("no_connections_message", null, null, null, "ok_button");

                await navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(notificationRequest).ConfigureAwait(false);
                return;
            }

            var confirmed = items.Count == 1;

            if (!confirmed)
            {
                var confirmRequest = new ConfirmationRequest("open_many_connections_confirmation", items.Count.ToString());

                confirmed = (bool)await navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(confirmRequest).ConfigureAwait(false);
            }

            if (!confirmed)
                return;

            // Connecting runs on the thread pool and races OpenConnectionsTimeout. Awaiting the
            // task when it wins rethrows any failure into the catch below. When the delay wins,
            // the method returns while connecting keeps running.
            var connecting = Task.Run(() => ConnectToSecrets(items));
            if (await Task.WhenAny(
                connecting,
                Task.Run(() => Task.Delay(OpenConnectionsTimeout))) == connecting)
                await connecting;
        }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
            log.LogError("Unhandled exception in ExpandAllAction: {Ex}", ex);
        }
    }

    /// <summary>
    /// The new folder goes under the selected folder, or at the repository root when a repository
    /// is selected. The action expects the selected node to be one of those two kinds.
    /// </summary>
    private async void CreateFolderAction()
    {
        try
        {
            var selectedFolder = selectedNode as FolderViewModel;
            // A folder node does not carry its repository, so the repository is taken from
            // repositoriesIndex by the folder's RepositoryId.
            var selectedRepository =
                selectedNode is RepositoryViewModel repositoryViewModel ? repositoryViewModel : repositoriesIndex[selectedFolder.RepositoryId];

            var newFolder = new SecretFolder
            {
                SecretRepositoryId = selectedRepository.Id,
                ParentFolderId = selectedFolder?.Id
            };

            var folder = await ContentManager.CreateFolder(newFolder);

            var folderViewModel = mapper.Map<FolderViewModel>(folder);

            // The mapped view model is added to the repository's model before it is expanded and
            // selected, so the tree can find it.
            selectedRepository.UpdateModelByAddingFolder(folderViewModel);

            // The parent is expanded first so the new folder is visible when it is selected.
            if (selectedFolder is null)
                ExpandViewModelInTree(selectedRepository);
            else
                ExpandViewModelInTree(selectedFolder);

            SelectViewModelInTree(folderViewModel);

            await SelectNode(folderViewModel, false);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
            log.LogError("Unhandled exception in CreateFolderAction: {Ex}", ex);
        }
    }

    /// <summary>
    /// An async void entry point for the RDP menu action. The awaited overload catches its own
    /// exceptions.
    /// </summary>
    public async void CreateRdpSecret()
    {
        await CreateSecret(new RdpSecret());
    }

    /// <summary>
    /// The caller creates the secret. This method fills in where it goes, from the selected node,
    /// and saves it.
    /// </summary>
    public async Task CreateSecret(Secret secret)
    {
        try
        {
            var selectedFolder = selectedNode as FolderViewModel;
            var selectedRepository = selectedNode as RepositoryViewModel;
            
            // Example: with a folder selected, the secret gets that folder's RepositoryId and its
            // Id as ParentFolderId. With a repository selected, it gets the repository's Id and a
            // null ParentFolderId.
            secret.SecretRepositoryId = selectedRepository is null ? selectedFolder.RepositoryId : selectedRepository.Id;
            secret.ParentFolderId = selectedFolder?.Id;

            await ContentManager.CreateSecret(secret);

            // Calls SelectNode again on the node the secret was created under, with the same false
            // flag CreateFolderAction passes.
            await SelectNode(selectedFolder == null ? selectedRepository : selectedFolder, false);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
            log.LogError("Unhandled exception in CreateSecret: {Ex}", ex);
        }
    }
    
    public async void CreateSecret(string pluginKey)
    {
        try
        {
        var selectedFolder = selectedNode as FolderViewModel;
        var selectedRepository =
            selectedNode is RepositoryViewModel repoViewModel ? repoViewModel : repositoriesIndex[selectedFolder.RepositoryId];

        // Passes the repository model and the folder model to ContentManager. The folder is null
        // when a repository is selected.
        await ContentManager.CreateSecret(selectedRepository.Repository, selectedFolder?.SecretFolder);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
            log.LogError("Unhandled exception in CreateSecret: {Ex}", ex);
        }
    }
    
    /// <summary>
    /// Copies only the first element of the tuple from GetItemsForBulkCommand. Unlike the other
    /// actions, it has no try/catch.
    /// </summary>
    private async void CopySecretAction()
    {
        await copyPasteManager.Copy(GetItemsForBulkCommand().Item1);
    }
    #endregion
}
