/*
 * Keeps the tree of repositories in step with messenger notifications about repositories (settings
 * changed, created, deleted, unlocked) and with node selection. The Repositories observable
 * collection and the repositoriesIndex dictionary, keyed by repository id, are always changed
 * together. A repository is replaced by deep-copying its view model on the thread pool and then
 * putting the copy at the same position in both structures. Selection changes go out as
 * RepositoryFolderSelectedMessage, so that listeners can load the chosen repository and folder.
 * The async void handlers end their own failures: cancellations and unpublished connections are
 * swallowed, and any other exception is shown to the user and logged.
 */
namespace Dratanor.ConnectionManager.Core.ViewModels;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;

using AutoMapper;

using Microsoft.Extensions.Logging;

using Dratanor.ConnectionManager.Common;
using Dratanor.ConnectionManager.Common.Helpers;
using Dratanor.ConnectionManager.Common.Interfaces.Services;
using Dratanor.ConnectionManager.Common.Logging;
using Dratanor.ConnectionManager.Common.Messages;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Models.GroupPolicy;
using Dratanor.ConnectionManager.Common.Resources;
using Dratanor.ConnectionManager.Common.Repository;
using Dratanor.ConnectionManager.Common.Services;
using Dratanor.ConnectionManager.Common.Services.Base.Impl;
using Dratanor.ConnectionManager.Common.Services.Impl;
// using Dratanor.ConnectionManager.Core.Common.Helpers; (no part holds it; a namespace of this name would hide another one the file names)
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Messages;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
// using Dratanor.ConnectionManager.Core.ViewModels.WebPasswords; (no part holds it; a namespace of this name would hide another one or a type the file names)
using Dratanor.ConnectionManager.LocalStorage.Exceptions;
using Dratanor.ConnectionManager.Core.ViewModels.ToolTipTemplates;
using Dratanor.ConnectionManager.SecretServer.Exceptions;
using Dratanor.ConnectionManager.SecretServer.Messages;
using Dratanor.ConnectionManager.SecretServer.Services.Interfaces;

public sealed partial class RepositoriesViewModel : ViewModelBase<DummyRequest>
{
    #region Async operations

    //***************************************************
    public async void RefreshSelectedNode()
    {
        try
        {
            // The current selectedNode field is passed on as it is. Cancellation and
            // unpublished-connection exceptions are ignored here, and any other exception reaches
            // the user through errorProcessingManager.
            await RefreshRepository(selectedNode);
        }
        catch (OperationCanceledException)
        {
            // do nothing
        }
        catch (ConnectionCanceledByUserException)
        {
            // Do nothing
        }
        catch (ConnectionUnpublishedException)
        {
            //do not need to display unpublish connection as error, already shown
        }
        catch (Exception ex)
        {
            await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
            log.LogError("Unhandled exception in Favorite: {Ex}", ex);
        }
    }

    //***************************************************
    public async void SelectDefaultRepository()
    {
        // Awaits Favorite with folder-only selection turned off. Any exception Favorite throws is
        // not caught here.
        await Favorite(allowFolderOnly: false);
    }

    //***************************************************
    public async void OnRepositoryConnectionSettingsChangedMessage(
        Dratanor.ConnectionManager.Core.Messages.RepositoryConnectionSettingsChangedMessage message)
    {
        try
        {
            // If no view model is indexed under this id, the indexer throws KeyNotFoundException,
            // which the general catch below shows to the user.
            var oldVM = repositoriesIndex[message.RepositoryId];
            RepositoryViewModel model = null!;
            // DeepCopy runs on the thread pool. model is assigned inside the lambda, so the null!
            // value only lasts until the await completes.
            await Task.Run(async () =>
            {
                model = await oldVM.DeepCopy();
            });

            // Selection moves to the local repository before the swap, so the node being replaced
            // is no longer the selected one. Without a local repository, a selection message with
            // no repository is published instead.
            var localRepositoryVM = repositoriesIndex.Values.Where(r => r.IsLocalRepository).FirstOrDefault();
            if (localRepositoryVM != null)
            {
                SelectViewModelInTree(localRepositoryVM);
            }
            else
            {
                // In case we are being disposed
                messenger.Publish(new RepositoryFolderSelectedMessage(this));
            }

            // The copy keeps the old position, so the tree order does not change. If oldVM was
            // removed during the copy, IndexOf returns -1 and the indexer throws, which ends in
            // the general catch.
            Repositories[Repositories.IndexOf(oldVM)] = model;
            repositoriesIndex[model.Id] = model;

            ExpandViewModelInTree(model);
        }
        catch (OperationCanceledException)
        {
            // do nothing
        }
        catch (ConnectionCanceledByUserException)
        {
            // Do nothing
        }
        catch (ConnectionUnpublishedException)
        {
            //do not need to display unpublish connection as error, already shown
        }
        catch (Exception ex)
        {
            await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
            log.LogError("Unhandled exception in Favorite: {Ex}", ex);
        }
    }

    //***************************************************
    public async void OnRepositoryCreatedMessage(
        RepositoryCreatedMessage message)
    {
        try
        {
            int newInsertedRepoIndex;

            RepositoryViewModel? repositoryViewModel = null;
            // Builds a fresh view model from the provider's stored repository for the announced
            // id.
            repositoryViewModel = mapper.Map<RepositoryViewModel>(secretRepositoriesProvider.GetRepository(message.RepositoryId));

            // For a local repository, the lock flag is cleared both in storage and on the view
            // model before connecting. Both branches then connect and load the folder tree before
            // the repository appears in the list.
            if (repositoryViewModel.IsLocalRepository)
            {
                var repository = repositoryViewModel.Repository;
                repository.IsLocked = false;
                secretRepositoriesProvider.UpdateRepository(repository);
                repositoryViewModel.IsLocked = false;
                await repositoryViewModel.ConnectToRepository();
                await repositoryViewModel.LoadFolderTreeFromRepository();
            }
            else
            {
                await repositoryViewModel.ConnectToRepository();
                await repositoryViewModel.LoadFolderTreeFromRepository();
            }

            // Both structures are created together when no list exists yet, so the collection and
            // the index stay paired.
            if (Repositories == null)
            {
                Repositories = new MvxObservableCollection<RepositoryViewModel>();
                repositoriesIndex = new Dictionary<string, RepositoryViewModel>();
            }

            //search index to insert ne cloud repository
            //after local and unattached repositories
            newInsertedRepoIndex = GetIndexToInsertNewRepository(repositoryViewModel);

            Repositories.Insert(newInsertedRepoIndex, repositoryViewModel);
            // Indexer assignment overwrites an existing entry with the same id, where
            // Dictionary.Add would throw.
            repositoriesIndex[repositoryViewModel.Id] = repositoryViewModel;

            SelectViewModelInTree(repositoryViewModel);
            ExpandViewModelInTree(repositoryViewModel);
        }
        catch (OperationCanceledException)
        {
            // do nothing
        }
        catch (ConnectionCanceledByUserException)
        {
            // Do nothing
        }
        catch (ConnectionUnpublishedException)
        {
            //do not need to display unpublish connection as error, already shown
        }
        catch (Exception ex)
        {
            await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
            log.LogError("Unhandled exception in Favorite: {Ex}", ex);
        }
    }

    //***************************************************
    public async void OnRepositoryDeletedMessage(
        RepositoryDeletedMessage message)
    {
        // Unknown ids are ignored, and so are calls made before the index exists.
        if (repositoriesIndex != null &&
            repositoriesIndex.TryGetValue(message.RepositoryId, out var repositoryViewModel))
        {
            repositoriesIndex.Remove(message.RepositoryId);
            Repositories.Remove(repositoryViewModel);

            //if deleted repository is Cloud, select default repository
            //if deleted repository is local, account must be dettached
            //and local repository must remain
            RepositoryViewModel? repositoryRef = (!repositoryViewModel.IsLocalRepository) ?
                repositoriesIndex.Values.Where(r => r.IsLocalRepository).FirstOrDefault() :
                null;

            //if we dettach from Cloud repository we should refresh local repository for analog attached password
            if (repositoryRef != null)
            {
                try
                {
                    // A failure here is logged and shown to the user, but the local repository is
                    // still selected afterwards.
                    await repositoryRef.UpdateFoldersSecretServerCredentials();
                }
                catch (Exception ex)
                {
                    log.LogError("Unhandled exception in OnRepositoryDeletedMessage: {Ex}", ex);
                    await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
                }
                SelectViewModelInTree(repositoryRef);
            }
            else
            {
                messenger.Publish(new RepositoryFolderSelectedMessage(this));
            }
        }
    }

    //***************************************************
    public async void OnRepositoryUnlockedMessage(
        Dratanor.ConnectionManager.SecretServer.Messages.RepositoryUnlockedMessage message)
    {
        try
        {
            // A missing id throws KeyNotFoundException, which is handled by the general catch.
            var viewmodelForUnlockedRepository = repositoriesIndex[message.RepositoryId];
            int index = Repositories.IndexOf(viewmodelForUnlockedRepository);
            if (index != -1)
            {
                log.LogDebug("Repository unlocked {RepositoryName}", viewmodelForUnlockedRepository.Name);

                RepositoryViewModel model = null!;
                await Task.Run(async () =>
                {
                    model = await viewmodelForUnlockedRepository.DeepCopy();
                });

                // Records whether the unlocked repository is the selected node. The check compares
                // ids because the copy is a new object and a reference check would not match it.
                var selectThisVM = false;
                if (selectedNode is RepositoryViewModel selectedRepoVM)
                {
                    selectThisVM = selectedRepoVM.Id == message.RepositoryId;
                }

                // The position is read again after the await. If the view model was removed while
                // it was being copied, the index is -1 and nothing is replaced.
                index = Repositories.IndexOf(viewmodelForUnlockedRepository);

                //repostiory column could change during model update
                if (index != -1)
                {
                    Repositories[index] = model;
                    repositoriesIndex[model.Id] = model;

                    if (selectThisVM)
                    {
                        SelectViewModelInTree(model);
                    }
                    ExpandViewModelInTree(model);
                    // Raises a change notification for the whole Repositories property after the
                    // item replacement and the tree updates.
                    await RaisePropertyChanged(nameof(Repositories));
                }
            }
        }
        catch (OperationCanceledException)
        {
            // do nothing
        }
        catch (ConnectionCanceledByUserException)
        {
            // Do nothing
        }
        catch (ConnectionUnpublishedException)
        {
            //do not need to display unpublish connection as error, already shown
        }
        catch (Exception ex)
        {
            await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
            log.LogError("Unhandled exception in Favorite: {Ex}", ex);
        }
    }

    //***************************************************
    public async Task SelectNode(object? obj, bool forceFolderUpdate)
    {
        // The as cast yields null for any object that is not a RepositoryEntityViewModel. Such an
        // object clears SelectedNode, but if it is non-null it still triggers the navigation
        // below.
        SelectedNode = obj as RepositoryEntityViewModel;

        UpdateCommands();

        if (obj != null)
        {
            // Navigation to the explorer happens for every non-null obj, before any message is
            // published.
            await navigationService.Navigate<ExplorerViewModel>();

            var repositoryViewModel = obj as RepositoryViewModel;
            var folderViewModel = obj as FolderViewModel;

            SecretFolder? secretFolder = null;
            // For a folder, the owning repository is found through RepositoryId and the folder id
            // is taken from its SecretFolder. A repository node sends a null folder id.
            if (folderViewModel != null)
            {
                secretFolder = folderViewModel.SecretFolder;
                repositoryViewModel = repositoriesIndex[folderViewModel.RepositoryId];
            }

            // An object that is neither a repository nor a folder publishes nothing.
            if (repositoryViewModel != null)
            {
                messenger.Publish(new RepositoryFolderSelectedMessage(
                    this,
                    repositoryViewModel.Repository.Id,
                    secretFolder?.Id,
                    forceFolderUpdate));
            }
        }
    }

    #endregion
}
