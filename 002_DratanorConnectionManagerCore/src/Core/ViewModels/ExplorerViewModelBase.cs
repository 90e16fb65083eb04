/*
 * Handles explorer actions on the current selection: marking entries as favorites, re-filtering
 * the content, and double-clicking an entry to open a folder or connect to a secret. Each action
 * holds an app wait state while it works and ignores cancellation exceptions. Other failures are
 * shown to the user and logged. Bulk favoriting gets its entity list from GetItemsForBulkCommand,
 * which uses the single selected item, pages through every loaded entity, or takes the
 * multi-selection, and pairs the entities with their view models.
 */
using Dratanor.ConnectionManager.Common.Models;
using System.Collections.Generic;
using Dratanor.ConnectionManager.Core.ViewModels;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Utils;
// using Dratanor.ConnectionManager.Core.Common; (no part holds it; a namespace of this name would hide another one the file names)
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Dialogs.Requests;
using Dratanor.ConnectionManager.Core.Utils;
using Dratanor.ConnectionManager.Localization;
using Dratanor.ConnectionManager.SecretServer.Constants;
using Dratanor.ConnectionManager.SecretServer.Exceptions;

namespace Dratanor.ConnectionManager.Core.ViewModels
{
    public abstract partial class ExplorerViewModelBase : TabViewModelWithoutRequestBase
    {
        public async Task FavoriteAsync(RepositoryEntityViewModel viewModel, bool isFavorite) 
        {
            try
            {
                using AppWaitState appWaitState = await AppWaitState.CreateWaitState(appWaitStateManager);

                if (viewModel != null)
                {
                    SecretRepositoryEntity updatedEntity = null;
                    // The provider call runs on the thread pool, and the returned entity is mapped
                    // onto the existing view model.
                    await Task.Run(async () => updatedEntity = await favoriteSecretsProvider.Favorite(viewModel.Entity, isFavorite));
                    mapper.Map<SecretRepositoryEntity, RepositoryEntityViewModel>(updatedEntity, viewModel);
                }
                else if (needToSelectLoadingItems || (selectedItems?.Count > 0) || (selectedItem != null))
                {
                    var entities = await GetItemsForBulkCommand();

                    IEnumerable<SecretRepositoryEntity> updatedEntities = null;
                    await Task.Run(async () => updatedEntities = await favoriteSecretsProvider.Favorite(entities.Item1, isFavorite));

                    var updatedEntitiesList = updatedEntities.ToList();
                    // Updated entities are paired with view models by index, so this relies on the
                    // provider returning them in the same order as the input list.
                    for(int i = 0; i < entities.Item2.Count; i++)
                        mapper.Map<SecretRepositoryEntity, RepositoryEntityViewModel>(updatedEntitiesList[i], entities.Item2[i]);
                }

                UpdatePossibilities();
            }
            catch (Exception e) when (e is OperationCanceledException or ConnectionCanceledByUserException or ConnectionUnpublishedException)
            {
                //do nothing
            }
            catch (Exception ex)
            {
                // Any other failure is reported by its message and logged; the wait state has
                // already been disposed by the time this catch runs.
                await errorProcessingManager.ShowErrorMessageToUser(ex.Message);

                log.LogError("Unhandled exception in Favorite: {Ex}", ex);
            }
        }
        /// <summary>
        /// Because this is async void, callers cannot await it, so exceptions from UpdateContent
        /// are handled here.
        /// </summary>
        public async void FilterChangedAction(string filterText)
        {
            NeedToSelectLoadingItems = false;

            textForFiltering = filterText;

            isLoading = true;
            // The selection is cleared because the filtered content replaces the current list.
            SelectedItem = null;

            {
                using AppWaitState appWaitState = await AppWaitState.CreateWaitState(appWaitStateManager);

                try
                {
                    await UpdateContent(true);
                }
                catch (Exception e) when (e is OperationCanceledException or ConnectionCanceledByUserException or ConnectionUnpublishedException)
                {
                    //do nothing
                }
                catch (Exception ex)
                {
                    await errorProcessingManager.ShowErrorMessageToUser(ex.Message);

                    log.LogError("Unhandled exception in FilterChangedAction: {Ex}", ex);
                }
            }

            // This runs after the inner block, so the wait state is disposed before loading is
            // marked finished.
            isLoading = false;
        }

        public async Task DoubleClick()
        {
            // CompareExchange with equal values only reads folderSelectedFlag atomically. The
            // second call sets folderClickFlag to 1 only if it was 0, so a double click arriving
            // while another is still being handled is ignored.
            if (selectedItem != null &&
                Interlocked.CompareExchange(ref folderSelectedFlag, 0, 0) != 1 &&
                Interlocked.CompareExchange(ref folderClickFlag, 1, 0) != 1)
            {
                // The selection is captured because it can change during the awaits below.
                var viewModel = selectedItem;
                try
                {

                var iViewModel = viewModel as SecretViewModel;
                if (iViewModel == null)
                {
                    using AppWaitState appWaitState = await AppWaitState.CreateWaitState(appWaitStateManager);

                    await FolderDoubleClick();
                }
                else
                {
                    if (iViewModel is SecretServerSecretViewModel iiViewModel &&
                        iiViewModel.AccessSecretError != AccessSecretError.None)
                    {
                        // Secret Server secrets that report an access error go through
                        // AccessSecret before connecting.
                        await AccessSecret(iiViewModel); 
                    }

                    await Connect(iViewModel);
                }
                }
                finally
                {
                    // The flag is reset in finally, so a failed open or connect does not block
                    // later double-clicks.
                    Interlocked.CompareExchange(ref folderClickFlag, 0, 1);
                }
            }
        }

        protected async Task<Tuple<List<SecretRepositoryEntity>, List<RepositoryEntityViewModel>>> GetItemsForBulkCommand(Func<Secret, bool> predicate = null)
        {
            List<RepositoryEntityViewModel> items = selectedItems;

            // A single selected item wins when there is no multi-selection or the selection is
            // ignored; the predicate is not applied in this case.
            if ((selectedItems.IsNullOrEmpty() || ignoreSelection) && selectedItem != null)
            {
                items = new List<RepositoryEntityViewModel> { selectedItem };
                return new Tuple<List<SecretRepositoryEntity>, List<RepositoryEntityViewModel>>(new List<SecretRepositoryEntity>() { selectedItem.Entity }, items);
            }

            List<SecretRepositoryEntity> entities;
            if (needToSelectLoadingItems)
            {
                var request = CreateRequest();
                request.PageSize = GetAllItemsPageSize;

                entities = new List<SecretRepositoryEntity>();
                GetEntitiesResult result;
                // The offset equals the number of entities gathered so far, and the loop stops on
                // the first empty page. For example, two pages of 100 give offsets 0 and 100, then
                // offset 200 returns nothing.
                do
                {
                    request.Offset = entities.Count;
                    result = await GetEntities(request).ConfigureAwait(false);
                    entities.AddRange(result.Entities);
                } while (result.Entities.Count > 0);

                // Non-secret entities are always kept. A secret is dropped only when a predicate
                // exists and returns false, because a null predicate yields null, which is not
                // false.
                entities = entities.Where(ce => ce is not Secret secret || predicate?.Invoke(secret) != false).ToList();
            }
            else if (!selectedItems.IsNullOrEmpty())
                entities = selectedItems.Select(ci => ci.Entity).ToList();
            else
                entities = new List<SecretRepositoryEntity>();


            return new Tuple<List<SecretRepositoryEntity>, List<RepositoryEntityViewModel>>(entities, items);
        }
    }
}
