/*
 * A dialog view model that lets the user browse Secret Server repositories, choose a repository or
 * folder, page through its secrets and return the chosen secret with the server URL. Prepare maps
 * the configured repositories, keeps the Secret Server ones sorted by name, and connects and loads
 * the folder tree of each unlocked one. Selecting a node, changing the filter and loading more all
 * go through LoadSecrets, which builds a paged request from the selected folder, the filter text
 * and the number of secrets already shown. IsLoading keeps secret loads from overlapping, and two
 * interlocked flags keep node selection and repository unlocking apart. Messenger handlers swap
 * repository view models on lock and unlock events until FinishDialog unsubscribes them.
 */
using AutoMapper;
using Dratanor.ConnectionManager.Common.Interfaces.Repository;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Interactions;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.Messages;
using Dratanor.ConnectionManager.Core.Utils;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using Dratanor.ConnectionManager.SecretServer.Exceptions;
using Dratanor.ConnectionManager.SecretServer.Messages;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels
{
    public class SelectSecretServerSecretDialogViewModel :
        DialogViewModelBase<DummyRequest, SelectSecretServerSecretResponse>
    {
        private bool isLoading;
        /// <summary>
        /// Number of secrets requested per load, not a page index: each request asks for up to 30
        /// entries starting at the current offset.
        /// </summary>
        private const int DefaultPage = 30;

        private readonly ISecretRepositoriesProvider secretRepositoriesProvider;
        private readonly IMapper mapper;
        private readonly IConfigurationManager configurationManager;
        private readonly IMvxMessenger messenger;
        private readonly IErrorProcessingManager errorProcessingManager;

        private readonly ILogger<SelectSecretServerSecretDialogViewModel> log;

        private SecretViewModel selectedSecret;

        private MvxObservableCollection<RepositoryViewModel> repositories;
        private MvxObservableCollection<SecretViewModel> secrets;
        private List<RepositoryViewModel> repositoryViews;
        private RepositoryViewModel selectedRepository;
        private FolderViewModel selectedFolder;

        /// <summary>
        /// Set to 1 while SelectNodeAction runs; UnlockRepositoryAction reads it and does nothing
        /// while a selection is in progress.
        /// </summary>
        private volatile int folderSelectedFlag = 0;
        /// <summary>
        /// Set to 1 while an unlock request is in progress, so a second unlock click is ignored; it
        /// is released in UnlockRepositoryAction and in RepositoryUnlockedAction.
        /// </summary>
        private volatile int folderClickFlag = 0;

        /// <summary>
        /// Maps repository Id to the view model instance currently held in Repositories; the lock
        /// and unlock handlers replace entries so the later IndexOf calls find the instance
        /// actually in the collection.
        /// </summary>
        private Dictionary<string, RepositoryViewModel> repositoriesIndex;

        /// <summary>
        /// Tokens are kept so FinishDialog can unsubscribe each of the four handlers.
        /// </summary>
        private readonly MvxSubscriptionToken repositoryLockedMessageToken;
        private readonly MvxSubscriptionToken repositoryUnlockedMessageToken;
        private readonly MvxSubscriptionToken repositoryUnlockingStartedMessageToken;
        private readonly MvxSubscriptionToken repositoryUnlockingCanceledMessageToken;

        /// <summary>
        /// The view handles these interactions to select or expand the tree node for a given view
        /// model; this class only raises requests.
        /// </summary>
        public MvxInteraction<SelectTreeViewNodeRequest> SelectTreeViewNodeInteraction { get; private set; }
        public MvxInteraction<ExpandTreeViewNodeRequest> ExpandTreeViewNodeInteraction { get; private set; }
        public IMvxCommand SelectCommand { get; set; }
        public IMvxCommand CancelCommand { get; set; }
        public IMvxCommand LoadMoreCommand { get; set; }
        public IMvxCommand ViewLoadedCommand { get; private set; }
        public IMvxCommand SelectNodeCommand { get; private set; }
        public IMvxCommand UnlockRepositoryCommand { get; private set; }
        public IMvxCommand FilterChangedCommand { get; set; }

        public SecretViewModel SelectedSecret
        {
            get => selectedSecret;
            // SelectCommand can execute only while a secret is set, so each change must
            // re-evaluate it.
            set
            {
                selectedSecret = value;
                RaisePropertyChanged(() => SelectedSecret);
                SelectCommand.RaiseCanExecuteChanged();
            }
        }

        public RepositoryViewModel SelectedRepository
        {
            get => selectedRepository;
            set
            {
                selectedRepository = value;
                RaisePropertyChanged(() => SelectedRepository);
            }
        }

        public FolderViewModel SelectedFolder
        {
            get
            {
                return selectedFolder;
            }
            set
            {
                selectedFolder = value;
                RaisePropertyChanged(() => SelectedFolder);
            }
        }

        public MvxObservableCollection<RepositoryViewModel> Repositories
        {
            get => repositories;
            set
            {
                repositories = value;
                RaisePropertyChanged(() => Repositories);
            }
        }

        public MvxObservableCollection<SecretViewModel> Secrets
        {
            get => secrets;
            set
            {
                secrets = value;
                RaisePropertyChanged(() => Secrets);
            }
        }

        public string TextForFiltering
        {
            get => textForFiltering;
            set
            {
                // Setting the same text neither reloads nor raises a change notification; a
                // different value reloads the secret list before notifying.
                if (!textForFiltering.Equals(value))
                {
                    textForFiltering = value;
                    UpdateSecretListWithFilter();
                    RaisePropertyChanged(nameof(TextForFiltering));
                }
            }
        }

        /// <summary>
        /// Starts empty rather than null because the TextForFiltering setter calls Equals on this
        /// field.
        /// </summary>
        private string textForFiltering = String.Empty;

        public bool IsLoading
        {
            get => isLoading;
            set
            {
                isLoading = value;
                RaisePropertyChanged(nameof(IsLoading));
            }
        }

        public SelectSecretServerSecretDialogViewModel(IMvxNavigationService navigationService,
            ILocalization localization,
            IMapper mapper,
            IMvxMessenger messenger,
            IConfigurationManager configurationManager,
            ISecretRepositoriesProvider secretRepositoriesProvider,
            IErrorProcessingManager errorProcessingManager,
            ILoggerFactory logProvider,
            IAppWaitStateManager appWaitStateManager) : base(navigationService, localization, appWaitStateManager)
        {
            // Collections and commands are created here, and the four repository messages are
            // subscribed on the main thread so their handlers can modify the bound Repositories
            // collection.
            this.secretRepositoriesProvider = secretRepositoriesProvider;
            this.mapper = mapper;
            this.configurationManager = configurationManager;
            this.messenger = messenger;
            this.errorProcessingManager = errorProcessingManager;

            log = logProvider.CreateLogger<SelectSecretServerSecretDialogViewModel>();

            SelectTreeViewNodeInteraction = new MvxInteraction<SelectTreeViewNodeRequest>();
            ExpandTreeViewNodeInteraction = new MvxInteraction<ExpandTreeViewNodeRequest>();

            Secrets = new MvxObservableCollection<SecretViewModel>();

            SelectCommand = new MvxCommand(SelectAction, () => SelectedSecret != null);
            CancelCommand = new MvxCommand(CancelAction);
            LoadMoreCommand = new MvxCommand(LoadMoreAction);
            ViewLoadedCommand = new MvxCommand<object>(ViewLoadedAction);
            SelectNodeCommand = new MvxCommand<object>(SelectNodeAction);
            // The unlock command is enabled only when CanUnlockRepository finds a selected, locked
            // repository.
            UnlockRepositoryCommand = new MvxCommand(UnlockRepositoryAction, CanUnlockRepository);
            FilterChangedCommand = new MvxCommand<string>(FilterChangedAction);

            repositoryLockedMessageToken = messenger.SubscribeOnMainThread<RepositoryLockedMessage>(RepositoryLockedAction);
            repositoryUnlockedMessageToken = messenger.SubscribeOnMainThread<RepositoryUnlockedMessage>(RepositoryUnlockedAction);
            repositoryUnlockingStartedMessageToken = messenger.SubscribeOnMainThread<RepositoryUnlockingStartedMessage>(RepositoryUnlockingStartedAction);
            repositoryUnlockingCanceledMessageToken = messenger.SubscribeOnMainThread<RepositoryUnlockingCanceledMessage>(RepositoryUnlockingCanceledAction);
        }

        public override void Prepare()
        {
            base.Prepare();

            var repositories = secretRepositoriesProvider.GetRepositories();

            // Only Secret Server repositories are kept, ordered by name, and listed so they can be
            // indexed and iterated.
            repositoryViews =
                mapper.Map<IEnumerable<SecretRepository>, IEnumerable<RepositoryViewModel>>(repositories)
                    .Where(r => r.IsSecretServerRepository)
                    .OrderBy(r => r.Name)
                    .ToList();

            repositoriesIndex = repositoryViews.ToDictionary(v => v.Id);

            bool isRepositorySelected = false;
            // List.ForEach does not await an async lambda: each one runs up to its first await and
            // the rest continues later, so Repositories is assigned below before the connections
            // finish. Locked repositories are skipped and stay locked.
            repositoryViews.ForEach(async repositoryViewModel =>
            {
                if (repositoryViewModel.IsLocked)
                {
                    return;
                }

                using var waitState = await AppWaitState.CreateWaitState(appWaitStateManager);

                // IsLoading is set per repository; with several repositories, the first one to
                // finish clears it while the others may still be loading.
                IsLoading = true;

                await ConnectAndLoadTreeRepository(repositoryViewModel);

                IsLoading = false;

                // isRepositorySelected is shared by every lambda, so only the first repository to
                // finish is selected in the tree and has its secrets loaded. Errors are handled
                // inside ConnectAndLoadTreeRepository, so a repository whose connection failed
                // still reaches this point.
                if (isRepositorySelected)
                {
                    return;
                }

                isRepositorySelected = true;
                SelectViewModelInTree(repositoryViewModel);
                SelectNodeAction(repositoryViewModel);
            });

            Repositories = new MvxObservableCollection<RepositoryViewModel>(repositoryViews);
        }

        private void FilterChangedAction(string filterText)
        {
            // Assigning TextForFiltering already reloads when the text changed; that reload sets
            // IsLoading before its first await, so the explicit call then returns early. When the
            // text is unchanged, only the explicit call reloads.
            TextForFiltering = filterText;
            UpdateSecretListWithFilter();
        }

        /// <summary>
        /// Appends the next page: Offset is Secrets.Count, so with 30 secrets shown the request
        /// starts at entry 30. Does nothing while any load is in progress.
        /// </summary>
        private async void LoadMoreAction()
        {
            if (IsLoading)
            {
                return;
            }

            IsLoading = true;

            try
            {
                var entities = await LoadSecrets();

                foreach (var secret in entities)
                {
                    Secrets.Add(secret);
                }
            }
            catch (OperationCanceledException)
            {
               // No action required
            }
            catch (ConnectionCanceledByUserException)
            {
                // No action required
            }
            catch (ConnectionUnpublishedException)
            {
                // No action required
            }
            catch (Exception ex)
            {
                await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
                log.LogError(ex, "Unhandled exception in LoadMoreAction:");
            }
            finally
            {
                IsLoading = false;
            }
        }

        private async void UnlockRepositoryAction()
        {
            // CompareExchange with 0 and 0 only reads the flag atomically; a node selection in
            // progress blocks the unlock.
            if (1 == Interlocked.CompareExchange(ref folderSelectedFlag, 0, 0))
                return;

            // Takes the unlock flag only if it was 0; if it was already 1, another unlock is still
            // running.
            if (1 == Interlocked.CompareExchange(ref folderClickFlag, 1, 0))
                return;

            // The dictionary indexer throws if the selected Id is not in the index. The flag stays
            // held while the unlock is awaited and is released just below.
            var item = repositoriesIndex[SelectedRepository.Id];
            if (item?.IsLocked == true)
            {
                await configurationManager.UnlockRepository(item.Id);
            }

            Interlocked.CompareExchange(ref folderClickFlag, 0, 1);
        }

        /// <summary>
        /// Enabled only when a repository is selected and its Id is in the index; the locked state
        /// is read from the selected instance, not from the index entry.
        /// </summary>
        private bool CanUnlockRepository()
        {
            if (SelectedRepository == null)
                return false;

            var repo = repositoriesIndex[SelectedRepository.Id];
            return repo != null && selectedRepository.IsLocked;
        }

        private async Task<IEnumerable<SecretViewModel>> LoadSecrets()
        {
            // Secrets only, sorted by name ascending. Folder is null when a repository root is
            // selected. Subfolders are included only when a folder is selected and filter text is
            // present, so filtering searches the folder's subtree while plain browsing lists only
            // that folder. Offset is the current count, so callers that want a fresh list clear
            // Secrets first.
            var request = new GetEntitiesRequest()
            {
                SortColumn = "Name",
                SortDirection = System.ComponentModel.ListSortDirection.Ascending,
                ReturnSecretsOnly = true,
                FilterText = textForFiltering,
                Folder = selectedFolder?.SecretFolder,
                IncludeSubfolders = selectedFolder != null && !string.IsNullOrEmpty(textForFiltering),
                Offset = Secrets.Count,
                PageSize = DefaultPage
            };
            var result = await GetSecretsFromRepository(request);

            return result;
        }

        private async Task<IEnumerable<SecretViewModel>> GetSecretsFromRepository(GetEntitiesRequest request)
        {
            // The query goes through the adapter of SelectedRepository; each entity is cast to
            // Secret with `as` before mapping. Select is lazy, so mapping happens when the caller
            // enumerates the result.
            var resultEntities = await SelectedRepository.Adapter.GetEntities(request);

            IEnumerable<SecretViewModel> secrets = resultEntities.Entities.Select(s => mapper.Map<SecretViewModel>(s as Secret));
            return secrets;
        }


        /// <summary>
        /// Reloads the list from the start for the current filter, only when a repository is
        /// selected and unlocked, and only when no other load is running.
        /// </summary>
        private async void UpdateSecretListWithFilter()
        {
            if (IsLoading)
            {
                return;
            }

            IsLoading = true;

            try
            {
                using var waitState = await AppWaitState.CreateWaitState(appWaitStateManager);

                if (SelectedRepository != null && !SelectedRepository.IsLocked)
                {
                    // Clearing first makes LoadSecrets compute Offset 0 instead of appending after
                    // the old entries.
                    Secrets.Clear();
                    var entities = await LoadSecrets();
                    Secrets.ReplaceWith(entities);
                }
            }
            catch (OperationCanceledException)
            {
                // No action required
            }
            catch (ConnectionCanceledByUserException)
            {
                // No action required
            }
            catch (ConnectionUnpublishedException)
            {
                // No action required
            }
            catch (Exception ex)
            {
                await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
                log.LogError(ex, "Unhandled exception in LoadMoreAction: ");
            }
            finally
            {
                IsLoading = false;
            }
        }

        private void ViewLoadedAction(object obj)
        {
            // Once the view exists, each unlocked repository node is expanded; locked ones stay
            // collapsed.
            repositoryViews.ForEach(r =>
            {
                if (r.IsLocked)
                    return;

                ExpandViewModelInTree(r);
            });
        }

        private void SelectViewModelInTree(RepositoryViewModel model)
        {
            if (model != null)
            {
                // A null model raises nothing.
                SelectTreeViewNodeInteraction.Raise(new SelectTreeViewNodeRequest() { NodeViewModel = model });
            }
        }

        private void ExpandViewModelInTree(RepositoryViewModel model)
        {
            ExpandTreeViewNodeInteraction.Raise(new ExpandTreeViewNodeRequest() { NodeViewModel = model });
        }

        private async void SelectNodeAction(object obj)
        {
            // The node is either a FolderViewModel or a RepositoryViewModel. The call returns on
            // null, while loading, or when another selection holds the flag; CompareExchange takes
            // the flag in the same atomic step that checks it.
            if (obj == null || IsLoading || 1 == Interlocked.CompareExchange(ref folderSelectedFlag, 1, 0))
                return;

            try
            {
                IsLoading = true;

                // The list and folder are reset first, so a repository click shows the root with
                // no folder in the request.
                Secrets.Clear();
                SelectedFolder = null;

                var item = obj as FolderViewModel;
                var repo = obj as RepositoryViewModel;
                if (item != null)
                {
                    // For a folder, the owning repository is resolved through its RepositoryId in
                    // the index.
                    repo = repositoriesIndex[item.RepositoryId];
                    SelectedFolder = item;
                }

                SelectedRepository = repo;

                // Locked repositories are selected but show an empty list until they are unlocked.
                if (!SelectedRepository.IsLocked)
                {
                    using var waitState = await AppWaitState.CreateWaitState(appWaitStateManager);
                    var entities = await LoadSecrets();
                    Secrets.ReplaceWith(entities);
                }
            }
            catch (OperationCanceledException)
            {
                // No action required
            }
            catch (ConnectionCanceledByUserException)
            {
                // No action required
            }
            catch (ConnectionUnpublishedException)
            {
                // No action required
            }
            catch (Exception ex)
            {
                await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
                log.LogError(ex, "Unhandled exception in LoadMoreAction: ");
            }
            finally
            {
                IsLoading = false;
            }

            // The selection flag is released only after the finally block, so
            // UnlockRepositoryAction stays blocked for the whole load.
            Interlocked.CompareExchange(ref folderSelectedFlag, 0, 1);
        }

        private async Task ConnectAndLoadTreeRepository(RepositoryViewModel repositoryViewModel)
        {
            try
            {
                // Connecting, refreshing the folder cache and loading the folder tree run in that
                // order on the thread pool; IsLocked is cleared only if all three complete.
                // Exceptions surface at this await and are handled here, so callers continue
                // either way.
                await Task.Run(async () =>
                {
                    await repositoryViewModel.ConnectToRepository();
                    await repositoryViewModel.RefreshFolderCacheInRepository();
                    await repositoryViewModel.LoadFolderTreeFromRepository();

                    repositoryViewModel.IsLocked = false;
                });
            }
            catch (OperationCanceledException)
            {
                // No action required
            }
            catch (ConnectionCanceledByUserException)
            {
                // No action required
            }
            catch (ConnectionUnpublishedException)
            {
                // No action required
            }
            catch (Exception ex)
            {
                await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
                log.LogError(ex, "Unhandled exception in ConnectAndLoadTreeRepository: ");
            }
        }

        private void RepositoryLockedAction(RepositoryLockedMessage message)
        {
            // The shown view model is replaced by a freshly mapped copy from the provider so the
            // tree reflects the locked state, and the index is updated to that copy so later
            // lookups find the instance in the collection.
            var model = repositoriesIndex[message.RepositoryId];
            var updated = mapper.Map<RepositoryViewModel>(secretRepositoriesProvider.GetRepository(model.Id));
            var index = Repositories.IndexOf(model);
            Repositories[index] = updated;

            repositoriesIndex[updated.Id] = updated;

            SelectViewModelInTree(updated);
        }

        private async void RepositoryUnlockedAction(RepositoryUnlockedMessage message)
        {
            // A new view model is mapped, connected and given its folder tree on the thread pool;
            // model is the old instance, still needed to find its position in Repositories.
            var model = repositoriesIndex[message.RepositoryId];
            RepositoryViewModel updated = null;

            try
            {
                await Task.Run(async () =>
                {
                    updated = mapper.Map<RepositoryViewModel>(secretRepositoriesProvider.GetRepository(message.RepositoryId));
                    await updated.ConnectToRepository();
                    await updated.LoadFolderTreeFromRepository();
                });
            }
            catch (Exception ex)
            {
                // On failure, non-cancellation errors are reported, the unlock flag is released,
                // and the old view model stays in place.
                if (!(ex is OperationCanceledException || ex is ConnectionCanceledByUserException || ex is ConnectionUnpublishedException))
                {
                    await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
                    log.LogError(ex, "Unhandled exception in RepositoryUnlockedAction: ");
                }

                Interlocked.CompareExchange(ref folderClickFlag, 0, 1);
                return;
            }

            SelectedRepository = updated;
            // ConnectAndLoadTreeRepository connects again, refreshes the folder cache, reloads the
            // tree and clears IsLocked on the new instance.
            await ConnectAndLoadTreeRepository(updated);

            var index = Repositories.IndexOf(model);
            // If the old instance is no longer in Repositories, the handler returns without
            // replacing it or updating the index.
            if (index == -1)
            {
                return;
            }

            Repositories[index] = updated;
            repositoriesIndex[updated.Id] = updated;

            // The new node is selected, expanded and has its secrets loaded, then the unlock flag
            // is released.
            SelectViewModelInTree(updated);
            ExpandViewModelInTree(updated);
            SelectNodeAction(updated);

            Interlocked.CompareExchange(ref folderClickFlag, 0, 1);
        }

        private void RepositoryUnlockingStartedAction(RepositoryUnlockingStartedMessage message)
        {
            var model = repositoriesIndex[message.RepositoryId];
            // The same instance is assigned back to its own index so the collection raises a
            // replace notification and the bound view redraws the unlocking state.
            model.IsUnlocking = true;
            var index = Repositories.IndexOf(model);
            Repositories[index] = model;
        }

        private void RepositoryUnlockingCanceledAction(RepositoryUnlockingCanceledMessage message)
        {
            var model = repositoriesIndex[message.RepositoryId];
            // A fresh copy from the provider replaces the instance marked as unlocking, and the
            // index is pointed at the copy.
            var updated = mapper.Map<RepositoryViewModel>(secretRepositoriesProvider.GetRepository(model.Id));
            var index = Repositories.IndexOf(model);
            Repositories[index] = updated;

            repositoriesIndex[updated.Id] = updated;
        }

        private async void SelectAction()
        {
            // The response carries the chosen secret with Result true and the URL of the selected
            // repository, read after casting it to SecretServerRepository.
            await FinishDialog(new SelectSecretServerSecretResponse
            {
                SelectedSecret = SelectedSecret,
                Result = true,
                SelectedSecretSecretServerUrl = (SelectedRepository.Repository as SecretServerRepository).Url
            });
        }

        private async void CancelAction()
        {
            await FinishDialog(new SelectSecretServerSecretResponse { Result = false });
        }

        protected override void CloseDialogAction()
        {
            // Closing the dialog by other means is handled as a cancel.
            CancelAction();
        }

        protected override async Task FinishDialog(SelectSecretServerSecretResponse response)
        {
            // All four subscriptions are removed before the base finishes the dialog, so the
            // repository handlers stop receiving messages once it closes.
            messenger.Unsubscribe<RepositoryLockedMessage>(repositoryLockedMessageToken);
            messenger.Unsubscribe<RepositoryUnlockedMessage>(repositoryUnlockedMessageToken);
            messenger.Unsubscribe<RepositoryUnlockingStartedMessage>(repositoryUnlockingStartedMessageToken);
            messenger.Unsubscribe<RepositoryUnlockingCanceledMessage>(repositoryUnlockingCanceledMessageToken);

            await base.FinishDialog(response);
        }
    }
}
