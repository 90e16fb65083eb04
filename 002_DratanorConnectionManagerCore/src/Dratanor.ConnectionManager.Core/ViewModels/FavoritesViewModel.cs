/*
 * Shows the user's favorite secrets as an explorer tab, loading them a page at a time from the
 * favorite secrets provider. UpdateContent appends the next page or, when asked to clear, starts
 * over. CreateRequest computes the page offset from what is already shown. Items in Content that
 * are no longer favorites are still counted in ItemsCount but left out of the offset.
 * ReloadContentToShowEntity replaces the list with the first page and selects one entity.
 * Favoriting from the move command and the refresh command both end in one of these reloads.
 */
namespace Dratanor.ConnectionManager.Core.ViewModels;

using AutoMapper;
using Localization;
using Managers;
using Messages;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using ViewModels.Navigation;
using Constants;
using Common.Constants;
using Common.Interfaces;
using Common.Interfaces.FavoriteSecrets;
using Common.Interfaces.Repository;
using Common.Models;
using DryIoc;
using LocalStorage;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

public class FavoritesViewModel : ExplorerViewModelBase
{
    public FavoritesViewModel(IMvxNavigationService navigationService,
        ISecretServerSecretManager secretManager,
        ISecretsGridMetadataProvider gridMetadataProvider,
        ISessionManager sessionManager,
        IFavoriteSecretsProvider favoriteSecretsProvider,
        IExportImportLocalStorage exportImportLocalStorage,
        IMvxMessenger messenger,
        IMapper mapper,
        IAppWaitStateManager appWaitStateManager,
        ILocalization localization,
        IAppSettings appSettings,
        IErrorProcessingManager errorProcessingManager,
        ILoggerFactory logProvider,
        ICopyPasteManager copyPasteManager,
        IResolverContext scope,
        ISecretRepositoriesProvider repositoriesProvider,
        ISecretGroupManager secretGroupManager)
             : base(navigationService,
                    secretManager,
                    gridMetadataProvider,
                    sessionManager,
                    favoriteSecretsProvider,
                    exportImportLocalStorage,
                    messenger,
                    mapper,
                    appWaitStateManager,
                    errorProcessingManager,
                    localization,
                    logProvider.CreateLogger<FavoritesViewModel>(),
                    copyPasteManager,
                    appSettings,
                    scope,
                    repositoriesProvider,
                    secretGroupManager)
    {
        Content = new MvxObservableCollection<RepositoryEntityViewModel>();
        // The parameter is either a single entity model or a list of them; MoveToSelectedAction
        // handles both.
        MoveToSelectedCommand = new MvxCommand<object>(MoveToSelectedAction);
        FolderParents = new MvxObservableCollection<RepositoryEntityViewModel>();
    }

    public override TabModelImage? Image => TabModelImage.Favorites;


    protected override async Task UpdateContent(bool clear = false)
    {
        var total = 0;
        IEnumerable<SecretRepositoryEntity>? items = null;
        // Counted before any clearing, so shown items that are no longer favorites still add to
        // ItemsCount below.
        var countLoadingItems = Content.Count(i => !i.IsFavorite);

        if (clear)
        {
            content.Clear();
        }

        // The provider call runs on a worker thread. Any exception is swallowed, leaving items
        // null and total zero, so the view shows an empty result instead of failing.
        await Task.Run(async () =>
        {
            try
            {
                var result = await favoriteSecretsProvider.GetFavorites(CreateRequest(false)).ConfigureAwait(false);

                items = result.Entities;
                total = result.TotalCount;
            }
            catch
            {
                // no flows
            }
        });

        ItemsCount = total + countLoadingItems;

        // The page is turned into view models lazily and built only when SetEntities or
        // AddEntities enumerates it.
        var entities = (items ?? Enumerable.Empty<SecretRepositoryEntity>()).Select(ViewModelFromEntity);

        // An empty list takes the whole page; otherwise the page is appended after the rows
        // already shown.
        if (Content.Count == 0)
        {
            SetEntities(entities);
        }
        else
        {
            if (clear)
            {
                content.Clear();
            }

            AddEntities(entities);
        }

        // When nothing is loaded, the tab shows its no-match state instead of an empty grid.
        ContentType = Content.Count > 0 ? ExplorerContentType.Entities : ExplorerContentType.NoMatchFind;
    }

    protected override async Task<GetEntitiesResult> GetEntities(GetEntitiesRequest request)
        => await favoriteSecretsProvider.GetFavorites(request);

    protected override async Task ReloadContentToShowEntity(SecretRepositoryEntity entity, bool clearSelection = true)
    {
        var request = CreateRequest(true);
        RepositoryEntityViewModel? targetModel = null;

        if (clearSelection)
        {
            // With selection reset, loading items are not selected again after the reload.
            NeedToSelectLoadingItems = false;
        }

        var result = await favoriteSecretsProvider.GetFavorites(request);

        var items = result.Entities;

        // The list is replaced by the first page, and the entity to show is picked out while the
        // models are built.
        SetEntities(items.Select(e =>
        {
            var model = ViewModelFromEntity(e);

            if (model.Id == entity.Id)
            {
                targetModel = model;
            }

            return model;
        }));

        ItemsCount = result.TotalCount;

        if (clearSelection && targetModel != null)
        {
            // Nothing is selected if the entity is not in the first 30 results.
            SelectItemInteraction.Raise(targetModel);
        }
    }

    protected GetEntitiesRequest CreateRequest(bool reload)
    {
        // Example: 30 rows shown, 2 of them no longer favorites, gives offset 30 − 2 = 28. The
        // provider's list no longer has those 2, so its next page starts at 28. A reload always
        // starts at 0.
        var countLoadingItems = reload ? 0 : Content.Count(i => !i.IsFavorite);
        return new ()
        {
            Offset = (reload ? 0 : Content.Count) - countLoadingItems,
            PageSize = 30,
            FilterText = textForFiltering,
            SortColumn = sortColumn,
            SortDirection = sortDirection
        };
    }

    protected override Task FolderDoubleClick()
    {
        string? repositoryId = null,
                parentId = null;

        // A repository gives only its id. A folder gives its repository and itself as parent. Any
        // other selection sends both ids as null.
        if (selectedItem is RepositoryViewModel repository)
        {
            repositoryId = repository.Id;
        }
        else if (selectedItem is FolderViewModel folder)
        {
            repositoryId = folder.RepositoryId;
            parentId = folder.Id;
        }

        messenger.Publish(new NavigateToFolderMessage(this, repositoryId, parentId));

        return Task.FromResult(0);
    }

    protected async override void RefreshAction()
    {
        // The provider cache is cleared first so the reload that follows fetches fresh favorites
        // rather than cached ones.
        await favoriteSecretsProvider.ClearCache();
        await UpdateContent(true);
    }

    /// <summary>
    /// Because this is async void, the command returns before the favoriting and reloads finish.
    /// </summary>
    public async void MoveToSelectedAction(object content)
    {
        if (content is RepositoryEntityViewModel entityModel)
        {
            await Favorite(entityModel, true);
            await ReloadContentToShowEntity(entityModel.Entity);
        }
        else if (content is List<RepositoryEntityViewModel> list)
        {
            // Each model is favorited and then reloaded in turn. Every reload replaces the list,
            // so the last model's selection is the one that stays.
            foreach (var model in list)
            {
                await Favorite(model, true);
                await ReloadContentToShowEntity(model.Entity);
            }
        }
    }
}
