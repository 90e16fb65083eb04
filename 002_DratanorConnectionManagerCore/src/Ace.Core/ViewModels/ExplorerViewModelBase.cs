/*
 * Implements three explorer commands: bulk delete of the chosen items, bulk edit with in-place
 * replacement of the edited rows, and edit of the single selected entity. Delete and bulk edit
 * both start from GetItemsForBulkCommand, which returns the domain entities and their view models
 * as a pair. Delete holds an app wait state for its whole run, while bulk edit enters one only
 * after the edit call returns results. Each method is async void, so it catches its own exceptions
 * and reports them to the user and to the log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using Dratanor.ConnectionManager.Common.Resources;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Core.Constants;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.IocCollections.Factories;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.Messages;
using Dratanor.ConnectionManager.Core.ViewModels.Attachments;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using Dratanor.ConnectionManager.Core.ViewModels.ToolBars;
// using Dratanor.ConnectionManager.Core.ViewModels.ToolBars.Navigation; (no part holds it; a namespace of this name would hide another one the file names)
using Dratanor.ConnectionManager.Core.ViewModels.Tree;
using DryIoc;
using FluentValidation;
using FluentValidation.Internal;
using Microsoft.Extensions.Logging;
using MvvmCross.Plugin.Messenger;
using Dratanor.ConnectionManager.Core.Utils;
using Dratanor.ConnectionManager.Core.Utils.Sorting;
using Dratanor.ConnectionManager.Core.Utils.Sorting.Comparers;
using Dratanor.ConnectionManager.Core.ViewModels.RepositoryContent;
using Dratanor.ConnectionManager.Core.ViewModels.Shortcuts;
using Dratanor.ConnectionManager.LocalStorage.Models;
using Dratanor.ConnectionManager.SecretServer;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.ViewModels.Dashboards;
using Dratanor.ConnectionManager.Core.ViewModels.Monitor;
using Dratanor.ConnectionManager.LocalStorage.Repositories;
using Dratanor.ConnectionManager.SecureStrings;

namespace Dratanor.ConnectionManager.Core.ViewModels
{
    /// <summary>
    /// Base ViewModel for Explorer. Suitable for viewing single repository content, repositories content or search results.
    /// </summary>
    public abstract partial class ExplorerViewModelBase : TabViewModelWithoutRequestBase
    {
        /// <summary>
        /// Delete selected item in repository explorer
        /// </summary>
        private async void DeleteSelectedItemAction()
        {
            try
            {
                // Disposed when the method exits, including on exception, so the wait state covers
                // the delete, the reset and the list updates.
                using var _ = await AppWaitState.CreateWaitState(appWaitStateManager);

                var (items, models) = await GetItemsForBulkCommand();

                // If this throws, the count, selection and list below are left unchanged.
                await ContentManager.DeleteItems(items);

                await copyPasteManager.Reset();

                // Reduced by the number of deleted entities, e.g. 10 shown items with 3 deleted
                // leaves 7.
                ItemsCount -= items.Count;

                // Checked against the view models, not the entities, and before the rows are
                // removed from Content.
                if (models.Contains(this.selectedItem))
                {
                    SelectItemInteraction.Raise(null);
                }
                
                models.ForEach(model => Content.Remove(model));
                NeedToSelectLoadingItems = false;
                // Only the SecretFolder entities among the deleted items are attached to the
                // message.
                ExplorerBulkCommandCompletedMessage deleteMessage
                    = new ExplorerBulkCommandCompletedMessage(this, Repository?.Id, ItemCommandType.Delete)
                    {
                        DeletedFolders = items.OfType<SecretFolder>().ToList()
                    };
                // Whether anything is published depends on the message's HasFolders check.
                if (deleteMessage.HasFolders)
                {
                    messenger.Publish(deleteMessage);
                }
            }
            catch(OperationCanceledException)
            {
                // cancelled
            }
            catch (Exception ex)
            {
                // The user sees only the exception message; the full exception goes to the log.
                await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
                log.LogError("Unhandled exception in DeleteSelectedItemAction: {Ex}", ex);
            }
        }
        
        private async void EditSecret()
        {
            try
            {
                var models = await GetItemsForBulkCommand();

                // Secrets map to SecretViewModel and every other entity to FolderViewModel,
                // keeping input order so index i matches the result list below.
                var collection = models.Item1.Select(item => item is Secret
                    ? mapper.Map<SecretViewModel>(item)
                    : (RepositoryEntityViewModel)mapper.Map<FolderViewModel>(item)).ToList();

                // An existing ContentManager wins; only when it is null is a manager resolved from
                // the selected item's repository: non-Local types get the Secret Server manager,
                // Local gets the local one.
                var contentManager = ContentManager
                                     ?? (repositoriesProvider.GetRepository(selectedItem.RepositoryId).Type
                                         != SecretRepositoryType.Local
                                         ? (IRepositoryContentManager)scope.Resolve<ISecretServerRepositoryContentManager>()
                                         : scope.Resolve<ILocalRepositoryContentManager>());

                var resultSecrets = await contentManager.EditItems(models.Item1);
                // A null or empty result leaves the explorer untouched and skips the reload.
                if (resultSecrets != null && resultSecrets.Count > 0)
                {
                    using var _ = await AppWaitState.CreateWaitState(appWaitStateManager);

                    var resultCollection = resultSecrets.Select(item => item is Secret
                        ? mapper.Map<SecretViewModel>(item)
                        : (RepositoryEntityViewModel)mapper.Map<FolderViewModel>(item)).ToList();

                    // Inputs and results are paired by position.
                    for (int i = 0; i < models.Item1.Count; i++)
                    {
                        var expectedModel = collection[i];
                        var actualModel = resultCollection[i];
                        var currentEntity = actualModel.Entity;

                        // A row is replaced only when the name is unchanged; a renamed item keeps
                        // its old row until the reload at the end.
                        if (expectedModel.Name == currentEntity.Name)
                        {
                            var oldModelIndex = content.IndexOf(expectedModel);
                            if (oldModelIndex != -1)
                            {
                                // The same replacement is applied to the working list so later
                                // lookups see the new view model.
                                Content[oldModelIndex] = actualModel;
                                oldModelIndex = collection.IndexOf(expectedModel);
                                if (oldModelIndex != -1)
                                {
                                    collection[oldModelIndex] = actualModel;
                                }
                            }
                        }

                        // Each folder in the batch publishes a rename message with its original
                        // Id, whether or not its name changed.
                        if (expectedModel is FolderViewModel)
                        {
                            messenger.Publish<ExplorerFolderRenamedMessage>(
                                new ExplorerFolderRenamedMessage(this, actualModel.RepositoryId, expectedModel.Id));
                        }
                    }

                    // Count is above zero here, so the first edited entity is passed to the
                    // reload.
                    await ReloadContentToShowEntity(resultSecrets.FirstOrDefault());
                }
            }
            catch (Exception ex)
            {
                await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
                log.LogError("Unhandled exception in EditSecret: {Ex}", ex);
            }
        }

        private async void EditSelectedEntity()
        {
            try
            {
                // Unlike EditSecret, the manager is always chosen by repository type and
                // ContentManager is not consulted.
                var contentManager = repositoriesProvider.GetRepository(selectedItem.RepositoryId).Type
                                     != SecretRepositoryType.Local
                    ? (IRepositoryContentManager)scope.Resolve<ISecretServerRepositoryContentManager>()
                    : scope.Resolve<ILocalRepositoryContentManager>();

                // The returned items are discarded, so no rows are replaced or reloaded by this
                // method.
                await contentManager.EditItems(new List<SecretRepositoryEntity> { selectedItem.Entity });
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
                log.LogError("Unhandled exception in EditSelectedEntity: {Ex}", ex);
            }
        }
    }
}
