/*
 * Handles tree events for RepositoriesViewModel and implements SharedSecretsViewModel, an explorer
 * tab that lists shared secrets page by page. Selection changes go to SelectNode. Expanding a node
 * unlocks the selected repository if it is locked. A local-storage-loaded message starts one data
 * load once the configuration is unlocked. SharedSecretsViewModel asks sharedSecretsProvider for a
 * page whose offset is the number of items already in Content, then either replaces or appends the
 * results. RefreshAction clears the provider cache before reloading from the start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Models.Groups;
using Dratanor.ConnectionManager.Core.Constants;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.Messages;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using DryIoc;
using Microsoft.Extensions.Logging;
using MvvmCross.ViewModels;

namespace Dratanor.ConnectionManager.Core.ViewModels
{
    public sealed partial class RepositoriesViewModel : ViewModelBase<DummyRequest>
    {
        private async void OnSelectedItemChanged(object? obj)
        {
            // The selected object goes to SelectNode with false as its second argument.
            await SelectNode(obj, false);
        }

        private async void OnExpandedNodeChanged()
        {
            // Only a selected repository view model that reports IsLocked is unlocked. Other node
            // kinds and unlocked repositories are left unchanged.
            if (selectedNode is RepositoryViewModel selectedRepo && selectedRepo.IsLocked)
            {
                await configurationManager.UnlockRepository(selectedRepo.Id);
            }
        }

        private async void OnLocalStorageLoaded()
        {
            if (configurationManager.IsConfigurationUnlocked)
            {
                // Unsubscribing before the load stops later LocalStorageLoadedMessage deliveries
                // from loading again. While the configuration is still locked, the subscription
                // stays, so a later message can try again.
                messenger.Unsubscribe<LocalStorageLoadedMessage>(localStorageLoadedMessageToken);
                await LoadDataAsync();
            }
        }
    }

    public class SharedSecretsViewModel : ExplorerViewModelBase
    {
        private readonly ISharedSecretsProvider sharedSecretsProvider;

        public SharedSecretsViewModel(MvvmCross.Navigation.IMvxNavigationService navigationService, Managers.ISecretServerSecretManager secretManager, Managers.ISecretsGridMetadataProvider gridMetadataProvider, Managers.ISessionManager sessionManager, Common.Interfaces.FavoriteSecrets.IFavoriteSecretsProvider favoriteSecretsProvider, LocalStorage.IExportImportLocalStorage exportImportLocalStorage, MvvmCross.Plugin.Messenger.IMvxMessenger messenger, AutoMapper.IMapper mapper, Managers.IAppWaitStateManager appWaitStateManager, ILocalization localization, Common.Interfaces.IAppSettings appSettings, Managers.IErrorProcessingManager errorProcessingManager, Microsoft.Extensions.Logging.ILoggerFactory logProvider, Managers.ICopyPasteManager copyPasteManager, ISharedSecretsProvider sharedSecretsProvider, Common.Interfaces.Repository.ISecretRepositoriesProvider repositoriesProvider, IResolverContext scope, Managers.ISecretGroupManager secretGroupManager) : base(navigationService, secretManager, gridMetadataProvider, sessionManager, favoriteSecretsProvider, exportImportLocalStorage, messenger, mapper, appWaitStateManager, errorProcessingManager, localization, logProvider.CreateLogger<FavoritesViewModel>(), copyPasteManager, appSettings, scope, repositoriesProvider, secretGroupManager)
        {
            // This provider supplies every page of shared secrets, and RefreshAction clears its
            // cache.
            this.sharedSecretsProvider = sharedSecretsProvider;
            // Content starts empty, so the first UpdateContent call sees Count 0 and takes the
            // SetEntities path.
            Content = new();
            FolderParents = new();
        }

        public override TabModelImage? Image => TabModelImage.SharedSecrets;

        protected override async Task UpdateContent(bool clear = false)
        {
            IEnumerable<SecretRepositoryEntity>? items = null;
            // Clearing before the request matters because CreateRequest(false) takes its offset
            // from Content.Count. With clear set, the page is fetched from offset 0. Otherwise,
            // with 30 items loaded, the next request starts at offset 30.
            if (clear)
            {
                Content.Clear();
            }
            var total = 0;
            // The provider call runs on the thread pool. items and total are captured by the
            // lambda and read only after the await completes.
            await Task.Run(async () =>
            {
                var result = await sharedSecretsProvider.GetSharedSecrets(CreateRequest(false)).ConfigureAwait(false);
                items = result.Entities;
                total = result.TotalCount;
            });

            ItemsCount = total;
            // Select is lazy, so the view models are built when SetEntities or AddEntities
            // enumerates them.
            var convertedViewModels = items.Select(entity => ViewModelFromEntity(entity));
            // An empty Content is filled through SetEntities. A non-empty one has the new page
            // appended through AddEntities.
            if (Content.Count == 0)
            {
                SetEntities(convertedViewModels);
            }
            else
            {
                if (clear)
                {
                    Content.Clear();
                }
                AddEntities(convertedViewModels);
            }

            // NoRecordsFound is shown only when Content is still empty after the update.
            ContentType = Content.Count != 0 ? ExplorerContentType.List : ExplorerContentType.NoRecordsFound;
        }
        /// <summary>
        /// The caller's request is passed unchanged to the shared secrets provider.
        /// </summary>
        protected override async Task<GetEntitiesResult> GetEntities(GetEntitiesRequest request) => await sharedSecretsProvider.GetSharedSecrets(request);

        /// <summary>
        /// Always throws NotSupportedException, so callers must not reach this path for shared
        /// secrets.
        /// </summary>
        protected override Task ReloadContentToShowEntity(SecretRepositoryEntity entity, bool clearSelection) => throw new NotSupportedException();

        /// <summary>
        /// With reload set, the offset is 0. Otherwise it is the number of items already loaded.
        /// The page size is fixed at 30, and the filter and sort fields come from the explorer
        /// state.
        /// </summary>
        protected GetEntitiesRequest CreateRequest(bool reload) => new()
        {
            Offset = reload ? 0 : Content.Count,
            PageSize = 30,
            FilterText = textForFiltering,
            SortColumn = sortColumn,
            SortDirection = sortDirection
        };

        protected override Task FolderDoubleClick()
        {
            // A repository sets only repoId. A folder sets both its repository id and its own id.
            // Any other selection publishes the message with both values null.
            string? repoId = null, folderId = null;
            if (selectedItem is RepositoryViewModel repo)
            {
                repoId = repo.Id;
            }
            else if (selectedItem is FolderViewModel folder)
            {
                repoId = folder.RepositoryId;
                folderId = folder.Id;
            }
            messenger.Publish(new NavigateToFolderMessage(this, repoId, folderId));

            // Completes synchronously, because the publish needs no awaiting.
            return Task.FromResult(0);
        }

        protected override async void RefreshAction()
        {
            // The provider cache is cleared first, then UpdateContent(true) empties Content and
            // fetches from offset 0.
            await sharedSecretsProvider.ClearCache();
            await UpdateContent(true);
        }
    }
}
