/*
 * Part of the repositories view model that keeps the repository tree in step with messages and
 * user actions. Message handlers for folder refresh, folder rename and import completion look up
 * the repository view model by id in repositoriesIndex, reload folder trees from the repository
 * and merge them into the loaded model. Export and favorite actions work on the selected node or
 * the selected items while an app wait state is held. Each method catches its own exceptions:
 * cancellations are swallowed, and other errors are shown to the user and most are also logged.
 * This matters because async void methods cannot pass exceptions back to a caller.
 */
using System.Collections;
using Dratanor.ConnectionManager.Common;
using Dratanor.ConnectionManager.Common.Messages;
using Dratanor.ConnectionManager.Core.Converter;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.Extensions;
// using Dratanor.ConnectionManager.Core.File; (no part holds it; a namespace of this name would hide another one or a type the file names)
using Dratanor.ConnectionManager.Core.GroupNodes;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.Messages;
using Dratanor.ConnectionManager.Core.Services;
using Dratanor.ConnectionManager.Core.Utils;
using Dratanor.ConnectionManager.Core.Validators;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation.Tiles;
using Dratanor.ConnectionManager.Core.ViewModels.Tabs;
using Dratanor.ConnectionManager.Core.Extensions;
using Dratanor.ConnectionManager.LocalStorage;
// using AppVersion = Dratanor.ConnectionManager.Core.Extensions.AppVersion; (names a type no part holds; unused here)
using Dratanor.ConnectionManager.Common.Delegates;
using Microsoft.Extensions.Logging;

using Dratanor.ConnectionManager.Common.Models;
// using Dratanor.ConnectionManager.Common.Models.Enums; (no part holds it; a namespace of this name would hide another one the file names)
using Dratanor.ConnectionManager.Common.Models.PlatformNodes;
using Dratanor.ConnectionManager.Common.Platforms;
using Dratanor.ConnectionManager.Common.Services;
using Dratanor.ConnectionManager.Common.Services.SaveFile;

using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation.Tiles;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation.Toolbar;
using Dratanor.ConnectionManager.LocalStorage.Adapter;
using Dratanor.ConnectionManager.LocalStorage.Models;
using Dratanor.ConnectionManager.LocalStorage.Models.Entities;
using Dratanor.ConnectionManager.LocalStorage.Services;
using Dratanor.ConnectionManager.SecretServer;
using Dratanor.ConnectionManager.SecretServer.Exceptions;
using Dratanor.ConnectionManager.SecretServer.Settings;
using Dratanor.ConnectionManager.SecureStrings;
// using LiteDB; (not used here; no package of it is referenced)
using MvvmCross.Core;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Json.Localization;
using MvvmCross.Plugin.Messenger;
// using Serilog; (not used here; no package of it is referenced)
// using License = Dratanor.ConnectionManager.Core.Licensing.License; (names a type no part holds; unused here)
using Dratanor.ConnectionManager.Core.Dialogs.Enums;
using Dratanor.ConnectionManager.WebPasswords.Common.Models;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation.Status;
// using KeyboardKeys = Dratanor.ConnectionManager.Common.Models.KeyboardKeys; (names a type no part holds; unused here)
// using Dratanor.ConnectionManager.Core.Data.Database.Entities.WinAppliesDB; (no part holds it; a namespace of this name would hide another one or a type the file names)
// using Dratanor.ConnectionManager.Core.Data.Service; (no part holds it; a namespace of this name would hide another one or a type the file names)
using Dratanor.ConnectionManager.Core.Interfaces;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation.Actions;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels.InfoDialogs;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions.InfoDialogs;
using Dratanor.ConnectionManager.Core.Models;

// using Formats = Dratanor.ConnectionManager.Common.Models.Enums.Formats; (names a type no part holds; unused here)
using TimeoutException = Dratanor.ConnectionManager.Common.Exceptions.TimeoutException;

namespace Dratanor.ConnectionManager.Core.ViewModels
{
    public sealed partial class RepositoriesViewModel : ViewModelBase<DummyRequest>
    {
        /// <summary>
        /// Refreshes either one folder or the whole repository, depending on whether the message
        /// carries a folder id.
        /// </summary>
        private async void OnExplorerFolderRefreshedMessageHandler(ExplorerFolderRefreshedMessage message)
        {
            try
            {
                var repositoryViewModel = repositoriesIndex[message.RepositoryId];
                // With a null FolderId, or when no folder is returned, the ?? below falls back to
                // the repository itself; the cast gives both ?? operands a common type.
                var folderViewModel = message.FolderId != null
                    ? await repositoryViewModel.GetFolderFormRepository(message.FolderId)
                    : null;

                await RefreshRepository(folderViewModel ?? (RepositoryEntityViewModel)repositoryViewModel);
            }
            catch (OperationCanceledException){}
            catch (ConnectionCanceledByUserException)
            {
                // Suppressing exception
            }
            catch (ConnectionUnpublishedException)
            {
                // Suppressing exception
            }
            catch (Exception ex)
            {
                await errorProcessingManager.ShowErrorMessageToUser(ex.Message);

                log.LogError("Unhandled exception in Favorite: {Ex}", ex);
            }
        }

        /// <summary>
        /// Reloads the renamed folder's subtree and merges it into the repository model, either
        /// replacing the existing node or adding a new one.
        /// </summary>
        private async void OnExplorerFolderRenamedMessageHandler(ExplorerFolderRenamedMessage message)
        {
            try
            {
                var repositoryViewModel = repositoriesIndex[message.RepositoryId];

                FolderViewModel? updatedViewModel = null;

                // The lookup runs before the reload, so viewModel reflects the tree as it was; a
                // null result means the folder is not in the tree yet and takes the add branch.
                repositoryViewModel.TryGetFolderViewModel(message.FolderId, out var viewModel);
                // The load runs on the thread pool and assigns updatedViewModel inside the lambda,
                // which is why the uses below need the null-forgiving operator.
                await Task.Run(async () => updatedViewModel = await repositoryViewModel.LoadFolderTreeFromRepository(message.FolderId));

                if (viewModel != null)
                {
                    repositoryViewModel.UpdateModelByUpdatingFolder(viewModel, updatedViewModel!);
                }
                else
                {
                    repositoryViewModel.UpdateModelByAddingFolder(updatedViewModel!);
                }
            }
            catch (OperationCanceledException)
            {
                // Suppressing exception
            }
            catch (Exception ex)
            {
                await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
            }
        }

        /// <summary>
        /// After an import, reloads every imported folder into the repository model, then expands,
        /// selects and focuses the import target.
        /// </summary>
        private async void OnImportCompletedMessageHandler(ImportCompletedMessage message)
        {
            try
            {
            var repositoryViewModel = repositoriesIndex[message.RepositoryId];
            // The target folder is resolved before any merge, from the tree as it stood when the
            // message arrived; a null FolderId means the import went into the repository root.
            var folderViewModel = message.FolderId != null ? repositoryViewModel.GetFolderViewModel(message.FolderId) : null;

            // Only SecretFolder entries of the import result are reloaded; for example, an import
            // of two folders and three secrets triggers two reloads.
            var folders = message.ImportResult.Where(e => e is SecretFolder).ToList();
            foreach (var folder in folders)
            {
                repositoryViewModel.TryGetFolderViewModel(folder.Id, out var viewModel);

                // Folders are reloaded one after another on the current context, and each result
                // is merged before the next load starts.
                var updatedViewModel = await repositoryViewModel.LoadFolderTreeFromRepository(folder.Id);

                if (viewModel != null)
                {
                    repositoryViewModel.UpdateModelByUpdatingFolder(viewModel, updatedViewModel);
                }
                else
                {
                    repositoryViewModel.UpdateModelByAddingFolder(updatedViewModel);
                }
            }

            // Focus goes to the target folder when one was given, otherwise to the repository
            // node. The expand, tree selection and node selection steps run in the same order in
            // both branches.
            if (folderViewModel != null)
            {
                ExpandViewModelInTree(folderViewModel);
                SelectViewModelInTree(folderViewModel);
                await SelectNode(folderViewModel, false);
            }
            else
            {
                ExpandViewModelInTree(repositoryViewModel);
                SelectViewModelInTree(repositoryViewModel);
                await SelectNode(repositoryViewModel, false);
            }
            }
            catch (OperationCanceledException)
            {
                // Suppressing exception
            }
            catch (Exception ex)
            {
                await errorProcessingManager.ShowErrorMessageToUser(ex.Message);

                log.LogError("Unhandled exception in OnImportCompletedMessageHandler: {Ex}", ex);
            }
        }

        /// <summary>
        /// Export action
        /// </summary>
        private async void ExportSelectedAction()
        {
            // The wait state covers the dialog as well as the export and is disposed when the
            // method exits, including on exceptions.
            using var waitState = await AppWaitState.CreateWaitState(appWaitStateManager);

            try
            {
                var request = new ExportEntityRequest() { EntityName = selectedNode.Name };
                var result = await navigationService.Navigate<ExportEntityDialogViewModel, ExportEntityRequest, ExportEntityResponse>(request);

                // A false Result means the dialog was dismissed, so nothing is exported.
                if (result.Result)
                {
                    var dst = result.Path;

                    var exportOptions = new ExportOptions
                    {
                        ExportPassword = result.IsExportPassword
                    };

                    // Only a folder node passes its SecretFolder; for any other selected node type
                    // the folder argument is null.
                    await exportImportLocalStorage.Export(dst, (selectedNode as FolderViewModel)?.SecretFolder, exportOptions);
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                await errorProcessingManager.ShowErrorMessageToUser(ex.Message);

                log.LogError("Unhandled exception in ExportSelectedAction: {Ex}", ex);
            }
        }

        /// <summary>
        /// Sets or clears the favorite flag either on the single selected node or on the bulk
        /// selection, then copies the provider's returned entities back onto the view models.
        /// </summary>
        private async Task FavoriteSelectedNodes(bool isFavorite)
        {
            using var waitState = await AppWaitState.CreateWaitState(appWaitStateManager);

            try
            {
                // The single-node path is taken only when ignoreSelection is set and a node is
                // selected. Otherwise the bulk path needs at least one selected item, and with
                // neither nothing is changed.
                if (ignoreSelection && selectedNode != null)
                {
                    SecretRepositoryEntity? updatedEntity = null;

                    // The provider call runs on the thread pool, and its result is captured
                    // through the closure.
                    await Task.Run(async () => updatedEntity = await favoriteSecretsProvider.Favorite(selectedNode.Entity, isFavorite));

                    // The returned entity is mapped onto the existing node view model rather than
                    // replacing it, so the node already in the tree picks up the new state.
                    mapper.Map(updatedEntity, selectedNode);
                }
                else if (selectedItems?.Count > 0)
                {
                    // Only the entity view models of the bulk command are used here; the first
                    // tuple element is discarded.
                    var (_, entities) = GetItemsForBulkCommand();

                    IEnumerable<SecretRepositoryEntity>? updatedEntities = null;

                    await Task.Run(async () => updatedEntities = await favoriteSecretsProvider.Favorite(entities.Select(el => el.Entity), isFavorite));

                    // Results are paired with entities by position, so the provider must return
                    // them in the same order and at least as many. For example, three entities in
                    // gives updatedEntitiesList[0..2], which is mapped onto entities[0..2].
                    var updatedEntitiesList = updatedEntities.ToList();
                    for (var i = 0; i < entities.Count; i++)
                    {
                        mapper.Map(updatedEntitiesList[i], entities[i]);
                    }
                }

                // Runs after either branch, and also when neither applied, so that dependent state
                // is recomputed from the current favorite flags.
                UpdatePossibilities();
            }
            catch (OperationCanceledException) { }
            catch (ConnectionCanceledByUserException) { } 
            catch (ConnectionUnpublishedException) { }
            catch (Exception ex)
            {
                await errorProcessingManager.ShowErrorMessageToUser(ex.Message);

                log.LogError("Unhandled exception in Favorite: {Ex}", ex);
            }
        }
    }
}
