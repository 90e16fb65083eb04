using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Utils;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Constants;
using Dratanor.ConnectionManager.Core.Utils;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using Dratanor.ConnectionManager.SecretServer;
using Dratanor.ConnectionManager.SecretServer.Models;
using DryIoc;
using Dratanor.Licensing;
using Dratanor.Licensing.Common.Constants;

namespace Dratanor.ConnectionManager.Core.ViewModels
{
    /// <summary>
    /// Members the ExplorerViewModelBase parts call and no part holds, written from their callers: the grid's paging
    /// (load more, reload, cancel) on the subclasses' UpdateContent, the selection the bulk commands work on, and the
    /// paste into the current folder.
    /// </summary>
    public abstract partial class ExplorerViewModelBase
    {
        readonly SemaphoreSlim progress = new SemaphoreSlim(1, 1);
        CancellationTokenSource cts = new CancellationTokenSource();
        SessionConnectOptionsAndSecretId sessionConnectOptionsAndSecretId;

        // The tab's content, loaded when its view appears (ViewAppearing waits for it); the explorer, which follows the
        // tree's selected folder, does not wait for it.
        protected Task contentCalculatingTask => ReloadData();

        /// <summary>The checked-out secret's data the connect options show (null data: the access was lost).</summary>
        public SessionConnectOptionsAndSecretId SessionConnectOptionsAndSecretId
        {
            get => sessionConnectOptionsAndSecretId;
            set
            {
                sessionConnectOptionsAndSecretId = value;
                RaisePropertyChanged(nameof(SessionConnectOptionsAndSecretId));
            }
        }

        // A waiting load gives way to the next one.
        protected void CancelLoadingTask()
        {
            cts.Cancel();
            cts = new CancellationTokenSource();
        }

        protected Task LoadMoreAsync() => UpdateContent(false);

        protected Task ReloadAsync() => UpdateContent(true);

        protected async Task ReloadData()
        {
            using (await AppWaitState.CreateWaitState(appWaitStateManager))
                await ReloadAsync();
        }

        // The items a bulk command works on: the selected item alone, or the multi-selection.
        protected List<RepositoryEntityViewModel> ItemsForBulkCommandCanExecute() =>
            selectedItem != null && (ignoreSelection || selectedItems.IsNullOrEmpty())
                ? new List<RepositoryEntityViewModel> { selectedItem }
                : selectedItems ?? new List<RepositoryEntityViewModel>();

        // Pasting (store false), cutting and copying (store true) in the local storage need the Professional licence
        // level, as in the tree.
        protected bool CanBeCopied(List<SecretRepositoryEntity> entities, bool store = false, bool isCopying = true)
        {
            if (Repository?.IsLocalRepository == true && !MvvmCross.Mvx.IoCProvider.Resolve<ILicenseService>().ValidateLicenseLevel(LicensingGlobalConstants.LicenseLevelProfessional))
            {
                _ = errorProcessingManager.ShowErrorMessageToUser(!store ? CMResources.KeyStorePasteNotSupported
                    : isCopying ? CMResources.KeyStoreCopyNotSupported : CMResources.KeyStoreCutNotSupported);
                return false;
            }
            return entities != null && entities.Count > 0;
        }

        // Copies or moves the stored items into the selected folder (or the shown one).
        async Task PasteItems(ItemCommandType command, List<SecretRepositoryEntity> items)
        {
            var destination = (selectedItem as FolderViewModel ?? Folder)?.SecretFolder;
            using (await AppWaitState.CreateWaitState(appWaitStateManager))
            {
                if (command == ItemCommandType.Cut)
                    await ContentManager.MoveItems(destination, items);
                else
                    await ContentManager.CopyItems(destination, items);
            }
        }

        // The entities in the paste destination, read through the subclass's GetEntities.
        async Task<List<SecretRepositoryEntity>> SearchAllSecrets()
        {
            var request = CreateRequest();
            request.Offset = 0;
            request.PageSize = GetAllItemsPageSize;
            request.Folder = (selectedItem as FolderViewModel ?? Folder)?.SecretFolder;
            return (await GetEntities(request)).Entities ?? new List<SecretRepositoryEntity>();
        }

        // The checkout timer changed: the selected Secret Server secret is read again.
        async Task ReloadVisibleEntityViewModels()
        {
            if (selectedItem is SecretServerSecretViewModel secretViewModel)
                await AccessSecret(secretViewModel);
        }

        // Cancels the secret's pending access requests on its vault (as the manager's RequestSecretData part does).
        async Task CancelPendingAccessRequests(SecretServerSecretViewModel secretViewModel)
        {
            using var requestScope = scope.OpenScope();
            var dataProvider = requestScope.Resolve<ISecretServerDataProvider>();
            await dataProvider.Connect(repositoriesProvider.GetRepository(secretViewModel.Secret.SecretRepositoryId));
            foreach (var request in (await dataProvider.GetSecretAccessRequests(secretViewModel.Secret.Id)).Where(r => r.IsPending))
                await dataProvider.CancelSecretAccessRequest(request.Id);
        }

        async Task RefreshSelectedSecret(List<RepositoryEntityViewModel> items)
        {
            using (await AppWaitState.CreateWaitState(appWaitStateManager))
            {
                foreach (var secretViewModel in (items ?? new List<RepositoryEntityViewModel>()).OfType<SecretServerSecretViewModel>())
                    await AccessSecret(secretViewModel);
            }
            UpdateCommands();
        }
    }

    public class SessionConnectOptionsAndSecretId
    {
        public SecretData SecretData { get; set; }
    }
}
