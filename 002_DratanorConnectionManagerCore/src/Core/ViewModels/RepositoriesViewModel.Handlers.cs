/*
 * Handles the repository explorer's cut, paste, entity-changed and navigate-to-folder events. Cut
 * and paste move or copy entities under an application wait state and build an
 * ExplorerBulkCommandCompletedMessage listing removed and added folders. They apply that message
 * to the tree, then reselect the selected folder or, when no folder is selected, the source
 * repository. The handlers share repositoriesIndex, keyed by repository id, and selectedNode.
 * Exceptions other than cancellation in the cut, paste and navigate handlers are shown to the user
 * as messages.
 */
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Constants;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Messages;
using Dratanor.ConnectionManager.Core.Utils;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;

namespace Dratanor.ConnectionManager.Core.ViewModels;

public sealed partial class RepositoriesViewModel : ViewModelBase<DummyRequest>
{
    private async void OnCutActivated(object content)
    {
        // Content may be one entity view model or a list of them; anything else leaves items empty
        // and the handler returns.
        List<SecretRepositoryEntity> items = [];
        if (Check.That(content, out RepositoryEntityViewModel item))
        {
            items.Add(item.Entity);
        }
        else if (Check.That(content, out List<RepositoryEntityViewModel> list))
        {
            items.AddRange(list.Select(m => m.Entity));
        }

        if (!items.Any())
        {
            return;
        }

        try
        {
            using var waitState = await AppWaitState.CreateWaitState(appWaitStateManager);
            // Only the first item's repository id is used, both for the message and for the
            // fallback selection.
            var current = repositoriesIndex[items.FirstOrDefault().SecretRepositoryId];
            var selectedViewModel = selectedNode as FolderViewModel;
            // selectedViewModel is null when the selected node is not a folder, and that null is
            // passed on as the target folder.
            var updatedItems = await ContentManager.MoveItems(selectedViewModel?.SecretFolder, items);
            // The original folder entities are reported as deleted and the entities returned by
            // MoveItems as added or updated.
            var changeAcknowledgement = new ExplorerBulkCommandCompletedMessage(this, current.Id, ItemCommandType.Cut)
            {
                DeletedFolders = items.OfType<SecretFolder>().ToList(),
                AddedOrUpdatedFolders = updatedItems.OfType<SecretFolder>().ToList()
            };
            // Folder changes are applied only when the message carries folders, so moves of
            // non-folder entities skip this step.
            if (changeAcknowledgement.HasFolders)
            {
                await ApplyChangesInFolders(changeAcknowledgement);
            }

            if (selectedViewModel != null)
            {
                SelectViewModelInTree(selectedViewModel);
                await SelectNode(selectedViewModel, false);
            }
            else
            {
                SelectViewModelInTree(current);
                await SelectNode(current, false);
            }
        }
        catch (OperationCanceledException)
        {
            // no action
        }
        catch (Exception ex)
        {
            await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
            return;
        }

    }

    private async void OnPasteActivated()
    {
        try
        {
            var selectedViewModel = selectedNode as FolderViewModel;

            // currentCommand is nullable, and reading Value with no stored command throws
            // InvalidOperationException, which reaches the general catch below.
            var (currentCommand, sourceItems) = await copyPasteManager.GetCurrentCommand();
            var command = currentCommand.Value;
            var currentViewModel = repositoriesIndex[sourceItems.FirstOrDefault().SecretRepositoryId];
            // The wait state starts only after the command is read, so a failed read never enters
            // it.
            using var waitState = await AppWaitState.CreateWaitState(appWaitStateManager);
            // PasteItems runs on the thread pool, and ToList materializes the results before
            // OfType reads them below.
            var updatedItems = (await Task.Run(() => PasteItems(command, selectedViewModel, sourceItems))).ToList();
            // A cut clears the stored command after pasting, while a copy stays stored for further
            // pastes.
            if (command == ItemCommandType.Cut)
            {
                await copyPasteManager.Reset();
            }

            var changeAcknowledgement = new ExplorerBulkCommandCompletedMessage(this, currentViewModel.Id, command);
            // Only a cut removes the source folders from their old place.
            if (command == ItemCommandType.Cut)
            {
                changeAcknowledgement.DeletedFolders = sourceItems.OfType<SecretFolder>().ToList();
            }

            changeAcknowledgement.AddedOrUpdatedFolders = updatedItems.OfType<SecretFolder>().ToList();
            if (changeAcknowledgement.HasFolders)
            {
                await ApplyChangesInFolders(changeAcknowledgement);
            }

            if (selectedViewModel != null)
            {
                SelectViewModelInTree(selectedViewModel);
                await SelectNode(selectedViewModel, false);
            }
            else
            {
                SelectViewModelInTree(currentViewModel);
                await SelectNode(currentViewModel, false);
            }
        }
        catch (OperationCanceledException)
        {
            // no action
        }
        catch (Exception ex)
        {
            await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
            return;
        }
    }

    /// <summary>
    /// Rebuilds the changed repository or folder view model and swaps the new instance into the
    /// tree.
    /// </summary>
    private async Task OnEntityChangedMessageReceived(RepositoryEntityViewModel item)
    {
        using var waitState = await AppWaitState.CreateWaitState(appWaitStateManager);
        if (Check.That<RepositoryViewModel>(item, out var repositoryViewModel))
        {
            if (Repositories.IndexOf(repositoryViewModel) != -1)
            {
                RepositoryViewModel newViewModel = null;
                // DeepCopy runs off the calling thread, and the repository can leave Repositories
                // while it runs.
                await Task.Run(async () => newViewModel = await repositoryViewModel.DeepCopy());
                // If the repository was removed meanwhile, the copy is dropped rather than written
                // into the collection.
                if (Repositories.IndexOf(repositoryViewModel) == -1)
                {
                    return;
                }

                Repositories[Repositories.IndexOf(repositoryViewModel)] = newViewModel;
                // The index is updated too, so later lookups by id return the new instance.
                repositoriesIndex[newViewModel.Id] = newViewModel;
                SelectViewModelInTree(newViewModel);
                ExpandViewModelInTree(newViewModel);
            }
        }
        else
        {
            if (Check.That<FolderViewModel>(item, out var folderViewModel))
            {
                repositoryViewModel = repositoriesIndex[folderViewModel.RepositoryId];
                FolderViewModel newModel = null;
                // The folder is rebuilt as a one-element list; FirstOrDefault gives null if
                // nothing is returned.
                await Task.Run(async () => newModel = (await GetModelForFolders(repositoryViewModel, [folderViewModel])).FirstOrDefault());
                repositoryViewModel.UpdateModelByUpdatingFolder(folderViewModel, newModel);
                SelectViewModelInTree(newModel);
            }
        }
    }

    private async void OnNavigateToFolderMessageReceived(NavigateToFolderMessage message)
    {
        try
        {
            // Any exception from the repository lookup, folder lookup or selection is shown to the
            // user.
            var folderViewModel = repositoriesIndex[message.RepositoryId].GetFolderViewModel(message.FolderId);
            SelectViewModelInTree(folderViewModel);
        }
        catch (OperationCanceledException)
        {
            // no action
        }
        catch (Exception ex)
        {
            await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
            return;
        }
    }
}
