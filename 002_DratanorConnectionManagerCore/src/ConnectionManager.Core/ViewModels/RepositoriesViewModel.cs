/*
 * Handles favoriting, bulk session opening, refreshing, pasting and keeping folder trees in step
 * after bulk explorer commands. A full refresh connects, rebuilds the folder cache and reloads the
 * whole tree. A folder refresh reloads only that folder's subtree and merges it into the existing
 * model. When a bulk command completes, the message's repository id selects a repository from
 * repositoriesIndex, whose model then drops deleted folders and reloads added or updated ones,
 * depending on the command type.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Constants;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Messages;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;

namespace Dratanor.ConnectionManager.Core.ViewModels
{
    public sealed partial class RepositoriesViewModel : ViewModelBase<DummyRequest>
    {
        /// <summary>
        /// Fire-and-forget wrapper: callers cannot await it, and any exception from the awaited
        /// overload reaches no caller.
        /// </summary>
        async void Favorite()
        {
            await Favorite(true);
        }

        /// <summary>
        /// Only Item1, the entity list, goes to the provider; the view models in Item2 are not used
        /// here.
        /// </summary>
        async Task<IEnumerable<SecretRepositoryEntity>> FavoriteEntities(Tuple<List<SecretRepositoryEntity>, List<RepositoryEntityViewModel>> entities, bool isFavorite)
        {
            var updatedEntities = await favoriteSecretsProvider.Favorite(entities.Item1, isFavorite).ConfigureAwait(false);

            return updatedEntities;
        }

        ConfiguredTaskAwaitable BulkOpenSessions(List<Secret> items)
        {
            return sessionManager.BulkOpenSessions(items, null).ConfigureAwait(false);
        }

        /// <summary>
        /// Each step is awaited before the next begins, so the tree load runs after the connection
        /// and the cache refresh.
        /// </summary>
        async Task Refresh(RepositoryViewModel repositoryViewModel)
        {
            await repositoryViewModel.ConnectToRepository();
            await repositoryViewModel.RefreshFolderCacheInRepository();
            await repositoryViewModel.LoadFolderTreeFromRepository();
        }

        /// <summary>
        /// The cache is refreshed first, then only the subtree under this folder's id is loaded and
        /// merged into the existing folder view model.
        /// </summary>
        async Task Refresh(RepositoryViewModel repositoryViewModel, FolderViewModel folderViewModel)
        {
            await repositoryViewModel.RefreshFolderCacheInRepository();

            // just reload the tree from the directory navigated from
            var model = await repositoryViewModel.LoadFolderTreeFromRepository(folderViewModel.Id);
            repositoryViewModel.UpdateModelByUpdatingFolder(folderViewModel, model);
        }

        /// <summary>
        /// Cut moves the items and every other command copies them; a null destination hands a null
        /// folder to ContentManager.
        /// </summary>
        async Task<IEnumerable<SecretRepositoryEntity>> PasteItems(ItemCommandType command, FolderViewModel? destination, List<SecretRepositoryEntity> sourceItems)
        {
            return command == ItemCommandType.Cut
                ? await ContentManager.MoveItems(destination?.SecretFolder, sourceItems).ConfigureAwait(false)
                : await ContentManager.CopyItems(destination?.SecretFolder, sourceItems).ConfigureAwait(false);
        }

        async Task ApplyChangesInFolders(ExplorerBulkCommandCompletedMessage message)
        {
            var repository = repositoriesIndex[message.RepositoryId];

            switch (message.CommandType)
            {
                case ItemCommandType.Delete:
                    message.DeletedFolders.ForEach(folder =>
                    {
                        repository.UpdateModelByDeletingFolder(folder.Id);
                    });

                    break;

                case ItemCommandType.Copy:
                    foreach (var folder in message.AddedOrUpdatedFolders)
                    {
                        await AddOrUpdateFolder(repository, folder);
                    }

                    break;

                // A cut removes deleted folders first, then reloads each added or updated folder
                // one at a time.
                case ItemCommandType.Cut:
                    message.DeletedFolders.ForEach(folder =>
                    {
                        repository.UpdateModelByDeletingFolder(folder.Id);
                    });
                    foreach (var folder in message.AddedOrUpdatedFolders)
                    {
                        await AddOrUpdateFolder(repository, folder);
                    }
                    break;

                // Other command types leave the model unchanged.
                default:
                    break;
            }
        }

        /// <summary>
        /// Async void message handler, so exceptions from applying changes are not returned to the
        /// sender.
        /// </summary>
        async void OnExplorerBulkCommandCompleted(ExplorerBulkCommandCompletedMessage message)
        {
            await ApplyChangesInFolders(message);
        }

        async Task AddOrUpdateFolder(RepositoryViewModel repository, SecretFolder folder)
        {
            FolderViewModel? model;

            // The bool result is ignored; existing is null-checked afterwards to choose between
            // updating and adding.
            repository.TryGetFolderViewModel(folder.Id, out var existing);
            model = await repository.LoadFolderTreeFromRepository(folder.Id);

            if (existing is not null)
            {
                repository.UpdateModelByUpdatingFolder(existing, model);
            }
            else
            {
                repository.UpdateModelByAddingFolder(model);
            }
        }
    }
}
