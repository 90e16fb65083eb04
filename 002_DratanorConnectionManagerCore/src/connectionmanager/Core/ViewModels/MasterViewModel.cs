/*
 * Builds the master menu: navigation commands, the repository list, and repository selection. The
 * repository list is loaded once local storage is unlocked, either when the view appears with an
 * unlocked configuration or on a storage-loaded message. Only after loading does it subscribe to
 * repository messages, which then keep the list in step by replacing, inserting, editing or
 * removing items. A storage-unloaded message reverses this: it disposes those subscriptions,
 * clears the list, resets the load flag and locks the menu until storage is loaded again.
 */
using AutoMapper;

using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Interfaces.Repository;
using Dratanor.ConnectionManager.Common.Messages;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Interactions;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.Messages;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
// using Dratanor.ConnectionManager.Core.ViewModels.Root; (no part holds it; a namespace of this name would hide another one or a type the file names)
using Dratanor.ConnectionManager.SecretServer.Messages;

using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Dratanor.ConnectionManager.Core.ViewModels
{
    public sealed class MasterViewModel : ViewModelBase<DummyRequest>
    {
        private readonly IMvxNavigationService navigationService;
        private readonly IMvxMessenger messenger;
        private readonly ISecretRepositoriesProvider secretRepositoriesProvider;
        private readonly IMapper mapper;
        private readonly IConfigurationManager configurationManager;

        private IAppMenuSharedCommandManager sharedCommands;

        /// <summary>
        /// Each token keeps its messenger subscription alive; MvvmCross subscriptions are weakly
        /// held, so dropping or disposing a token ends that subscription. The repository tokens
        /// below are created in LoadDataAsync and disposed in LocalStorageUnloadedAction.
        /// </summary>
        private MvxSubscriptionToken repositoryFolderSelectedMessageToken;
        private MvxSubscriptionToken repositoryCreatedMessageToken;
        private MvxSubscriptionToken repositoryUnlockedMessageToken;
        private MvxSubscriptionToken repositoryLockedMessageToken;
        private MvxSubscriptionToken repositoryConnectionSettingsChangedMessageToken;
        private readonly MvxSubscriptionToken signinCanceledMessageToken;
        private MvxSubscriptionToken repositoryDeletedMessage;

        private bool childModelsCreated;
        /// <summary>
        /// Load gate: 0 means the repository list may be loaded, 1 means a load has started.
        /// LoadDataAsync sets it with Interlocked and LocalStorageUnloadedAction puts it back to 0.
        /// </summary>
        private int dataLoadFlag;

        private MvxObservableCollection<RepositoryViewModel> repositories;
        private MvxSubscriptionToken localStorageLoadedMessageToken;
        private readonly MvxSubscriptionToken localStorageUnloadedMessageMessageToken;
        private bool isAppInLockedMode;

        public MasterViewModel(
            IMvxNavigationService navigationService,
            IMvxMessenger messenger,
            ISecretRepositoriesProvider secretRepositoriesProvider,
            IMapper mapper,
            IAppMenuSharedCommandManager sharedCommands,
            IConfigurationManager configurationManager,
            IAppSettings appSettings)
        {
            this.navigationService = navigationService;
            this.messenger = messenger;
            this.secretRepositoriesProvider = secretRepositoriesProvider;
            this.mapper = mapper;
            this.configurationManager = configurationManager;
            this.SharedCommands = sharedCommands;

            this.ActiveSessionsCommand = new MvxCommand(this.ActiveSessionsAction);
            this.FavoritesCommand = new MvxCommand(this.FavoritesAction, this.CanExecuteCommand);
            this.RecentCommand = new MvxCommand(this.RecentAction, this.CanExecuteCommand);
            this.SharedSecretsCommand = new MvxCommand(this.SharedSecretsAction, this.CanExecuteCommand);
            this.ConnectionsCommand = new MvxCommand(this.ConnectionsAction, CanExecuteCommand);
            this.SelectRepositoryCommand = new MvxCommand<RepositoryViewModel>(this.SelectRepositoryAction);
            this.ConfigurationsCommand = new MvxCommand(this.ConfigurationsAction);
            this.GlobalSettingsCommand = new MvxCommand(this.GlobalSettingsAction);
            this.localStorageLoadedMessageToken = messenger.SubscribeOnMainThread<LocalStorageLoadedMessage>(this.LocalStorageLoadedAction);
            this.localStorageUnloadedMessageMessageToken = messenger.SubscribeOnMainThread<LocalStorageUnloadedMessage>(this.LocalStorageUnloadedAction);
            this.signinCanceledMessageToken = messenger.SubscribeOnMainThread<SigninCanceledMessage>(this.SigninCanceledAction);

            this.ResetNavigationCheckedButtonsInteraction = new MvxInteraction<ResetNavigationCheckedButtonsRequest>();
            this.SelectRepositoryItemInteraction = new MvxInteraction<SelectRepositoryItemRequest>();
            this.IsAppInLockedMode = appSettings.IsAppInLockedMode;
        }

        public bool IsAppInLockedMode
        {
            get { return isAppInLockedMode; }
            // Every change re-queries the commands that use CanExecuteCommand, so menu buttons
            // enable or disable at once when storage locks or unlocks.
            set
            {
                isAppInLockedMode = value;
                RaisePropertyChanged();
                UpdateCommands();
            }
        }

        public IAppMenuSharedCommandManager SharedCommands
        {
            get { return sharedCommands; }
            set
            {
                sharedCommands = value;
                RaisePropertyChanged();
            }
        }

        public MvxInteraction<ResetNavigationCheckedButtonsRequest> ResetNavigationCheckedButtonsInteraction { get; private set; }

        public MvxInteraction<SelectRepositoryItemRequest> SelectRepositoryItemInteraction { get; private set; }

        public IMvxCommand FavoritesCommand { get; set; }

        public IMvxCommand RecentCommand { get; set; }

        public IMvxCommand SharedSecretsCommand { get; set; }

        public IMvxCommand ConnectionsCommand { get; set; }

        public IMvxCommand ConfigurationsCommand { get; set; }

        public IMvxCommand GlobalSettingsCommand { get; set; }

        public IMvxCommand ActiveSessionsCommand { get; private set; }

        public IMvxCommand SelectRepositoryCommand { get; private set; }

        public MvxObservableCollection<RepositoryViewModel> Repositories
        {
            get { return repositories; }
            set
            {
                repositories = value;
                RaisePropertyChanged();
            }
        }

        private bool CanExecuteCommand()
        {
            return !IsAppInLockedMode;
        }

        /// <summary>
        /// A message with a null RepositoryId is ignored; ConnectionsAction publishes exactly such
        /// a message. Otherwise the view clears its checked navigation buttons before the
        /// repository item is selected.
        /// </summary>
        private void RepositoryFolderSelectedAction(RepositoryFolderSelectedMessage repositoryFolderSelectedMessage)
        {
            if (repositoryFolderSelectedMessage.RepositoryId != null)
            {
                ResetNavigationCheckedButtonsInteraction.Raise(new ResetNavigationCheckedButtonsRequest());
                SelectRepositoryItemInteraction.Raise(new SelectRepositoryItemRequest()
                {
                    RepositoryId = repositoryFolderSelectedMessage.RepositoryId,
                });
            }
        }

        private async void ConfigurationsAction()
        {
            await configurationManager.ProcessConfiguration();
        }

        private async void GlobalSettingsAction()
        {
            await configurationManager.ProcessGlobalSettings();
        }

        /// <summary>
        /// Finds the position a new repository would take if the list were sorted by
        /// IsSecretServerRepository (false first), then by Name. For example, with A and C (both
        /// false), inserting B gives A, B, C and returns 1. The index only fits if Repositories is
        /// already in that order.
        /// </summary>
        private int GetIndexToInsertNewRepository(RepositoryViewModel toInsert)
        {
            // The work is done on a copy, so the observable collection raises no change events
            // here.
            var collection = Repositories.ToList();
            collection.Add(toInsert);

            var withIndex = collection
                .OrderBy(r => r.IsSecretServerRepository)
                .ThenBy(f => f.Name)
                .ToList();

            return withIndex.IndexOf(toInsert);
        }

        private async void ActiveSessionsAction()
        {
            await this.Navigate<ActiveSessionsViewModel>();
        }

        private async void FavoritesAction()
        {
            await this.Navigate<FavoritesViewModel>();
        }

        private async void RecentAction()
        {
            await this.Navigate<RecentConnectionsViewModel>();
        }

        private async void SharedSecretsAction()
        {
            await this.Navigate<SharedSecretsViewModel>();
        }

        /// <summary>
        /// Navigates first, then publishes a folder message with no repository id, so subscribers
        /// can drop any repository folder selection.
        /// </summary>
        private async void ConnectionsAction()
        {
            await this.Navigate<ExplorerViewModel>();
            this.messenger.Publish(new RepositoryFolderSelectedMessage(this, null, null));
        }

        /// <summary>
        /// Subscribers are told which menu item was chosen, as a view model type with no repository
        /// id, before navigation starts.
        /// </summary>
        private async Task Navigate<T>()
            where T : IMvxViewModel<DummyRequest>
        {
            this.messenger.Publish(new MasterMenuItemSelectedMessage(this, null, typeof(T)));
            await navigationService.Navigate<T>();
        }

        /// <summary>
        /// The repositories child view is navigated to only on the first appearance; the flag is
        /// set after the await, once navigation finishes.
        /// </summary>
        public override async void ViewAppearing()
        {
            if (!this.childModelsCreated)
            {
                await this.navigationService.Navigate<RepositoriesViewModel>();
                this.childModelsCreated = true;
            }
        }

        /// <summary>
        /// When the configuration is already unlocked, the storage-loaded subscription is dropped
        /// and data is loaded directly. A later unload subscribes to storage-loaded again.
        /// </summary>
        public override async void ViewAppeared()
        {
            if (configurationManager.IsConfigurationUnlocked)
            {
                messenger.Unsubscribe<LocalStorageLoadedMessage>(localStorageLoadedMessageToken);
                await LoadDataAsync();
            }
        }

        /// <summary>
        /// Unlocks the menu and loads the list. If a load has already started since the last
        /// unload, LoadDataAsync returns at once.
        /// </summary>
        private async void LocalStorageLoadedAction(LocalStorageLoadedMessage obj)
        {
            IsAppInLockedMode = false;
            await LoadDataAsync();
        }

        /// <summary>
        /// Reverses LoadDataAsync and unlocks: repository subscriptions are disposed so no handler
        /// runs against the emptied list. The storage-loaded token is disposed before a new one is
        /// made, so only one such subscription exists.
        /// </summary>
        private void LocalStorageUnloadedAction(LocalStorageUnloadedMessage obj)
        {
            IsAppInLockedMode = true;
            this.repositoryFolderSelectedMessageToken?.Dispose();
            this.repositoryCreatedMessageToken?.Dispose();
            this.repositoryUnlockedMessageToken?.Dispose();
            this.repositoryLockedMessageToken?.Dispose();
            this.repositoryConnectionSettingsChangedMessageToken?.Dispose();
            this.repositoryDeletedMessage?.Dispose();
            this.localStorageLoadedMessageToken?.Dispose();
            this.localStorageLoadedMessageToken = messenger.SubscribeOnMainThread<LocalStorageLoadedMessage>(this.LocalStorageLoadedAction);
            // Reset so that the next storage-loaded message can load again.
            dataLoadFlag = 0;
            Repositories = new MvxObservableCollection<RepositoryViewModel>(); // remove all repos
        }

        private void SigninCanceledAction(SigninCanceledMessage obj)
        {
            IsAppInLockedMode = true;
        }

        /// <summary>
        /// CompareExchange writes 1 only if the flag is 0 and returns the previous value. A second
        /// call that finds 1 returns, so concurrent or repeated triggers load once per unlock.
        /// </summary>
        private async Task LoadDataAsync()
        {
            if (1 == Interlocked.CompareExchange(ref this.dataLoadFlag, 1, 0))
            {
                return;
            }

            // load data
            List<RepositoryViewModel> repositoryViews = null;
            // Fetching and mapping run on the thread pool. The assignment below runs after the
            // await, on the captured context.
            await Task.Run(() => repositoryViews = LoadData());
            // Local repositories come first, then by name.
            this.Repositories = new MvxObservableCollection<RepositoryViewModel>(
                repositoryViews.OrderByDescending(r => r.IsLocalRepository).ThenBy(f => f.Name));
            // Subscriptions are made only after Repositories holds the loaded items, so the
            // handlers below always find a list to search.
            this.repositoryFolderSelectedMessageToken = messenger.SubscribeOnMainThread<RepositoryFolderSelectedMessage>(RepositoryFolderSelectedAction);
            this.repositoryCreatedMessageToken = messenger.SubscribeOnMainThread<RepositoryCreatedMessage>(RepositoryCreatedAction);
            this.repositoryUnlockedMessageToken = messenger.SubscribeOnMainThread<RepositoryUnlockedMessage>(RepositoryUnlockedAction);
            this.repositoryLockedMessageToken = messenger.SubscribeOnMainThread<RepositoryLockedMessage>(RepositoryLockedAction);
            this.repositoryConnectionSettingsChangedMessageToken = messenger.SubscribeOnMainThread<RepositoryConnectionSettingsChangedMessage>(RepositoryConnectionSettingsChangedAction);
            this.repositoryDeletedMessage = messenger.SubscribeOnMainThread<RepositoryDeletedMessage>(RepositoryDeletedAction);
        }

        /// <summary>
        /// Gets every repository from the provider and maps each SecretRepository to a new
        /// RepositoryViewModel.
        /// </summary>
        private List<RepositoryViewModel> LoadData()
        {
            IEnumerable<SecretRepository> repositories = this.secretRepositoriesProvider.GetRepositories();
            return this.mapper.Map<IEnumerable<SecretRepository>, IEnumerable<RepositoryViewModel>>(repositories).ToList();
        }

        /// <summary>
        /// Passing null throws. Otherwise it publishes the repository id with no view model type,
        /// the reverse of what Navigate publishes.
        /// </summary>
        private void SelectRepositoryAction(RepositoryViewModel repositoryViewModel)
        {
            if (repositoryViewModel == null)
            {
                throw new ArgumentNullException(nameof(repositoryViewModel));
            }
            this.messenger.Publish(new MasterMenuItemSelectedMessage(this, repositoryViewModel.Id, null));
        }

        /// <summary>
        /// First throws InvalidOperationException when no listed repository has the id. The item is
        /// replaced with a fresh mapping at the same index, so its position is kept and the
        /// collection raises a replace change.
        /// </summary>
        private void RepositoryLockedAction(RepositoryLockedMessage message)
        {
            RepositoryViewModel viewToRemove = repositories.Where(r => r.Id == message.RepositoryId).First();
            RepositoryViewModel viewToInsert = mapper.Map<SecretRepository, RepositoryViewModel>(secretRepositoriesProvider.GetRepository(message.RepositoryId));
            Repositories[Repositories.IndexOf(viewToRemove)] = viewToInsert;
        }

        /// <summary>
        /// Same as RepositoryLockedAction: a fresh mapping of the repository replaces the old item
        /// in place, and First throws if the id is not listed.
        /// </summary>
        private void RepositoryUnlockedAction(RepositoryUnlockedMessage message)
        {
            RepositoryViewModel viewToRemove = repositories.Where(r => r.Id == message.RepositoryId).First();
            RepositoryViewModel viewToInsert = mapper.Map<SecretRepository, RepositoryViewModel>(secretRepositoriesProvider.GetRepository(message.RepositoryId));
            Repositories[Repositories.IndexOf(viewToRemove)] = viewToInsert;
        }

        /// <summary>
        /// Inserts at the sorted position from GetIndexToInsertNewRepository, not at the end.
        /// </summary>
        private void RepositoryCreatedAction(RepositoryCreatedMessage message)
        {
            var viewToInsert = mapper.Map<SecretRepository, RepositoryViewModel>(secretRepositoriesProvider.GetRepository(message.RepositoryId));
            Repositories.Insert(GetIndexToInsertNewRepository(viewToInsert), viewToInsert);
        }

        /// <summary>
        /// Maps onto the existing view model instance, so the collection keeps the same object and
        /// raises no change. First throws if the id is not listed.
        /// </summary>
        private void RepositoryConnectionSettingsChangedAction(RepositoryConnectionSettingsChangedMessage message)
        {
            RepositoryViewModel viewToEdit = repositories.Where(r => r.Id == message.RepositoryId).First();
            mapper.Map<SecretRepository, RepositoryViewModel>(secretRepositoriesProvider.GetRepository(message.RepositoryId), viewToEdit);
        }

        /// <summary>
        /// Unlike the other handlers, an unknown id does nothing here, because FirstOrDefault
        /// returns null.
        /// </summary>
        private void RepositoryDeletedAction(RepositoryDeletedMessage message)
        {
            RepositoryViewModel viewToRemove = repositories.Where(r => r.Id == message.RepositoryId).FirstOrDefault();
            if (viewToRemove != null)
            {
                Repositories.Remove(viewToRemove);
            }
        }

        /// <summary>
        /// ConfigurationsCommand and GlobalSettingsCommand were built without a CanExecute
        /// predicate, so they stay enabled; only the other four follow IsAppInLockedMode.
        /// ActiveSessionsCommand is not re-queried.
        /// </summary>
        private void UpdateCommands()
        {
            ConfigurationsCommand.RaiseCanExecuteChanged();
            GlobalSettingsCommand.RaiseCanExecuteChanged();
            FavoritesCommand.RaiseCanExecuteChanged();
            ConnectionsCommand.RaiseCanExecuteChanged();
            RecentCommand.RaiseCanExecuteChanged();
            SharedSecretsCommand.RaiseCanExecuteChanged();
        }
    }
}
