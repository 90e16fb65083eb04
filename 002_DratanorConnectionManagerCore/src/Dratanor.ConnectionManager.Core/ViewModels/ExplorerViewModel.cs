/*
 * Drives an explorer pane that shows either the list of all configured repositories or the paged
 * contents of one repository folder. It switches between the two when a folder-selected message
 * arrives or when the user double-clicks or clicks a parent, repository or folder. Messenger
 * subscriptions set up in the constructor feed lock, unlock, unlocking and credential-clearing
 * events into handlers that adjust ContentType, the shown Repository and the unlocking flags;
 * Close drops those subscriptions. Navigation funnels through SelectFolder, which resets the view,
 * connects to the repository when needed, and loads connection types, entities and breadcrumb
 * parents on a worker thread before assigning the results on the calling thread. Create, duplicate
 * and move commands call the content manager and then reload a page so the new or moved entity is
 * shown.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using DryIoc;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Exceptions;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Interfaces.FavoriteSecrets;
using Dratanor.ConnectionManager.Common.Interfaces.Repository;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Constants;
using Dratanor.ConnectionManager.Core.Interactions;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.Messages;
using Dratanor.ConnectionManager.Core.Utils;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using Dratanor.ConnectionManager.LocalStorage;
using Dratanor.ConnectionManager.SecretServer.Exceptions;
using Dratanor.ConnectionManager.SecretServer.Messages;

namespace Dratanor.ConnectionManager.Core.ViewModels
{
    /// <summary>
    /// Concrete explorer on top of ExplorerViewModelBase that decides which of the local, remote,
    /// locked, unlocking or all-repositories views is active and which commands are enabled for it.
    /// </summary>
    public class ExplorerViewModel : ExplorerViewModelBase
    {
        #region Member Variables

        /// <summary>
        /// True only while the shown repository is local; recomputed in the Repository setter and
        /// used as the can-execute of the create-folder, RDP and SSH commands and by CanAdd and
        /// CanLocalModify.
        /// </summary>
        private bool localModify;
        /// <summary>
        /// True only for a non-local repository that was not locked when it was assigned to
        /// Repository; exposed through CanRemoteModify.
        /// </summary>
        private bool remoteModify;
        /// <summary>
        /// Backing field of Repository; null while the all-repositories list is shown, so the
        /// methods that use repository.Adapter need a repository to be open.
        /// </summary>
        private RepositoryViewModel repository;

        /// <summary>
        /// Tokens are kept so that Close can unsubscribe each handler registered in the
        /// constructor.
        /// </summary>
        private readonly MvxSubscriptionToken repositoryLockedMessageToken;
        private readonly MvxSubscriptionToken repositoryUnlockedMessageToken;
        private readonly MvxSubscriptionToken clearLocalCredentialsMessageToken;
        private readonly MvxSubscriptionToken copyPasteCommandChangedMessageToken;
        private readonly MvxSubscriptionToken repositoryFolderSelectedMessageToken;
        private readonly MvxSubscriptionToken repositoryUnlockingStartedMessageToken;
        private readonly MvxSubscriptionToken repositoryUnlockingCanceledMessageToken;
        /// <summary>
        /// Application menu command slots; FocusChangedAction fills them with this pane's commands
        /// when the pane gains focus.
        /// </summary>
        private readonly IAppMenuSharedCommandManager sharedCommands;
        private readonly IConfigurationManager configurationManager;
        private readonly IUserSettingsProvider userSettingsProvider;
        /// <summary>
        /// Connection types offered by a Secret Server repository; filled in LoadFolderContent and
        /// cleared by CleanupModel.
        /// </summary>
        private List<SecretRepositoryEntityConnectionType> connectionTypes;
        /// <summary>
        /// Connection-type filter sent in every entity request built by CreateRequest; null after
        /// CleanupModel.
        /// </summary>
        private SecretRepositoryEntityConnectionType currentConnectionType;
        /// <summary>
        /// Id taken from the last selection handled by SelectFolder, where null means the
        /// all-repositories list. It is set before connecting, so it can name a repository that is
        /// still locked.
        /// </summary>
        private string repositoryId = "";
        /// <summary>
        /// Newest RepositoryFolderSelectedMessage received; guarded by semaphore and polled by the
        /// running FolderSelectedAction loop.
        /// </summary>
        private RepositoryFolderSelectedMessage lastMessage;
        private readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        private ConcurrentStack<RepositoryFolderSelectedMessage> stack = new ConcurrentStack<RepositoryFolderSelectedMessage>();
        /// <summary>
        /// Single-slot lock around every read and write of lastMessage.
        /// </summary>
        private readonly SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);

        #endregion

        #region Constructors

        /// <summary>
        /// Passes most services to the base class and keeps the three this class uses itself. It
        /// then subscribes to seven messages on the main thread, builds the commands and creates
        /// the two observable collections the view binds to.
        /// </summary>
        public ExplorerViewModel(
            IResolverContext scope,
            IMvxNavigationService navigationService,
            IMapper mapper,
            IFavoriteSecretsProvider favoriteSecretsProvider,
            IMvxMessenger messenger,
            IAppMenuSharedCommandManager sharedCommands,
            ISecretRepositoriesProvider repositoriesProvider,
            ILocalization localization,
            ISessionManager sessionManager,
            IErrorProcessingManager errorProcessingManager,
            ISecretServerSecretManager secretManager,
            IAppSettings appSettings,
            IAppWaitStateManager appWaitStateManager,
            IConfigurationManager configurationManager,
            IUserSettingsProvider userSettingsProvider,
            IExportImportLocalStorage exportImportLocalStorage,
            ILoggerFactory logProvider,
            ISecretsGridMetadataProvider gridMetadataProvider,
            ICopyPasteManager copyPasteManager,
            ISecretGroupManager secretGroupManager
            )
            : base(
              navigationService,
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
              logProvider.CreateLogger<ExplorerViewModel>(),
              copyPasteManager,
              appSettings,
              scope,
              repositoriesProvider,
              secretGroupManager
              )
        {
            this.sharedCommands = sharedCommands;
            this.configurationManager = configurationManager;
            this.userSettingsProvider = userSettingsProvider;

            // Handlers are delivered on the main thread, so they can touch the bound collections
            // directly.
            repositoryLockedMessageToken = messenger.SubscribeOnMainThread<RepositoryLockedMessage>(RepositoryLockedAction);
            repositoryUnlockedMessageToken = messenger.SubscribeOnMainThread<RepositoryUnlockedMessage>(RepositoryUnlockedAction);
            clearLocalCredentialsMessageToken = messenger.SubscribeOnMainThread<ClearLocalCredentialsMessage>(ClearLocalCredentials);
            // A copy/paste state change only needs command availability refreshed.
            copyPasteCommandChangedMessageToken = messenger.SubscribeOnMainThread<CopyPasteCommandChangedMessage>(m => UpdateCommands());
            repositoryFolderSelectedMessageToken = messenger.SubscribeOnMainThread<RepositoryFolderSelectedMessage>(FolderSelectedAction);
            repositoryUnlockingStartedMessageToken = messenger.SubscribeOnMainThread<RepositoryUnlockingStartedMessage>(RepositoryUnlockingStartedAction);
            repositoryUnlockingCanceledMessageToken = messenger.SubscribeOnMainThread<RepositoryUnlockingCanceledMessage>(RepositoryUnlockingCanceledAction);

            FocusChangedCommand = new MvxCommand<bool>(FocusChangedAction);
            ParentClickCommand = new MvxCommand<object>(ParentClickAction);
            MoveToSelectedCommand = new MvxCommand<object>(MoveToSelectedAction);
            // Folder and secret creation are allowed only in a local repository.
            CreateFolderCommand = new MvxCommand(CreateFolderAction, () => localModify);
            DuplicateCommand = new MvxCommand(DuplicateAction, CanDuplicateSelectedItem);
            CreateRdpSecretCommand = new MvxCommand(CreateRdpSecretAction, () => localModify);
            CreateSshSecretCommand = new MvxCommand(CreateSshSecretAction, () => localModify);
            UnlockRepositoryCommand = new MvxCommand(UnlockRepositoryAction, CanUnlockRepository);
            // Connect is enabled whenever a repository is shown, whether it is locked or not.
            ConnectToRepositoryCommand = new MvxCommand(ConnectToRepositoryAction, () => Repository != null);
            ResetGridSortAndSelectionSettingsInteraction = new MvxInteraction<ResetGridSortAndSelectionSettingsRequest>();

            // Content holds the loaded pages of entities, and FolderParents holds the breadcrumb
            // from the repository down to the open folder.
            Content = new MvxObservableCollection<RepositoryEntityViewModel>();
            FolderParents = new MvxObservableCollection<RepositoryEntityViewModel>();
        }
        #endregion

        /// <summary>
        /// Raised by CleanupModel so the view resets grid sorting and selection whenever a new
        /// location is opened.
        /// </summary>
        public MvxInteraction<ResetGridSortAndSelectionSettingsRequest> ResetGridSortAndSelectionSettingsInteraction { get; private set; }

        /// <summary>
        /// Bound to focus changes; the bool parameter tells FocusChangedAction whether the pane
        /// gained or lost focus.
        /// </summary>
        public IMvxCommand FocusChangedCommand { get; set; }

        #region Public Overriden Fields/Properties

        /// <summary>
        /// IMvxLifetime
        /// </summary>
        public override void ViewAppearing()
        {
        }

        /// <summary>
        /// Adding and local modification both follow localModify, and remote modification follows
        /// remoteModify.
        /// </summary>
        public override bool CanAdd => localModify;
        public override bool CanLocalModify => localModify;
        public override bool CanRemoteModify => remoteModify;
        public override TabModelImage? Image => TabModelImage.Explorer;

        #endregion
        /// <summary>
        /// Setting the property recomputes both modify flags, copies IsUnlocking from the
        /// provider's entry with the same id, refreshes possibilities and notifies the view.
        /// </summary>
        public override RepositoryViewModel Repository
        {
            get { return repository; }
            set
            {
                repository = value;
                localModify = repository != null && repository.IsLocalRepository;
                remoteModify = repository != null && !repository.IsLocalRepository && !repository.IsLocked;
                if (repository != null)
                {
                    // For any non-null value the unlocking flag comes from the provider's entry
                    // rather than from the assigned object, so the provider must know this id.
                    repository.IsUnlocking = repositoriesProvider.GetRepository(repository.Id).IsUnlocking;
                }
                UpdatePossibilities();

                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// List offered for choosing a connection type; setting it notifies the view.
        /// </summary>
        public List<SecretRepositoryEntityConnectionType> ConnectionTypes
        {
            get { return connectionTypes; }
            set
            {
                connectionTypes = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Only a change of Name triggers work: the setter raises a notification and starts a
        /// reload with the new type. The field itself is written inside
        /// SetCurrentConnectionTypeAction.
        /// </summary>
        public SecretRepositoryEntityConnectionType CurrentConnectionType
        {
            get { return currentConnectionType; }
            set
            {
                if (currentConnectionType?.Name != value?.Name)
                {
                    RaisePropertyChanged();
                    SetCurrentConnectionTypeAction(value);
                }
            }
        }

        /// <summary>
        /// Stores the chosen type and reloads the list from offset zero under a wait state.
        /// isLoading stays true for the whole reload and is reset in finally. Cancellation ends
        /// silently, and other errors are shown and logged.
        /// </summary>
        private async Task SetCurrentConnectionTypeAction(SecretRepositoryEntityConnectionType connectionType)
        {
            NeedToSelectLoadingItems = false;
            currentConnectionType = connectionType;
            isLoading = true;
            try
            {
                using (await AppWaitState.CreateWaitState(appWaitStateManager))
                {
                    await UpdateContent(true);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
                log.LogError("Unhandled exception in SetCurrentConnectionTypeAction: {Ex}", ex);
            }
            finally
            {
                isLoading = false;
            }
        }

        /// <summary>
        /// Appends the next page, or with clear=true loads a fresh first page. Data comes from the
        /// open repository when it is neither locked nor unlocking, or from the repository list
        /// when that view is active. In any other state nothing is loaded and ItemsCount becomes 0.
        /// </summary>
        protected override async Task UpdateContent(bool clear = false)
        {
            List<RepositoryEntityViewModel> entities = null;

            if (clear)
            {
                // Clearing before the fetch makes CreateRequest compute Offset 0 from the empty
                // Content. With clear=false and 30 items shown, the next request asks for offset
                // 30 instead.
                Content.Clear();
            }

            int total = 0;

            // Runs on a pool thread; a locked or unlocking repository outside the list view yields
            // no entities.
            async Task getData()
            {
                if (Repository != null && !Repository.IsLocked && !Repository.IsUnlocking)
                {
                    (entities, total) = await GetRepositoryFolderContent().ConfigureAwait(false);
                }
                else if (ContentType == ExplorerContentType.AllRepositories)
                {
                    (entities, total) = await GetRepositoriesContent().ConfigureAwait(false);
                } 
            }
            var task = Task.Run(getData);
            await task;

            // ItemsCount is the total reported by the source, not the number of items loaded so
            // far.
            ItemsCount = total;

            if (clear)
            {
                // Cleared again after the await, so Content holds only the fresh page even if
                // items were added to it during the fetch.
                Content.Clear();
            }

            if (entities != null)
            {
                AddEntities(entities);
            }
        }

        /// <summary>
        /// Delegates paging to the open repository's adapter, so repository must not be null here.
        /// </summary>
        protected override async Task<GetEntitiesResult> GetEntities(GetEntitiesRequest request)
        {
            return await repository.Adapter.GetEntities(request);
        }

        /// <summary>
        /// Requests a page positioned at the given entity and replaces Content with it, keeping
        /// multi-selection by id. When clearSelection is true it also raises SelectItemInteraction
        /// for the target.
        /// </summary>
        protected override async Task ReloadContentToShowEntity(SecretRepositoryEntity entity, bool clearSelection = true)
        {
            var request = CreateRequest();
            string targetId = entity.Id;
            request.ScrollToEntity = entity;

            if (clearSelection)
            {
                NeedToSelectLoadingItems = false;
            }

            RepositoryEntityViewModel targetModel = null;
            var result = await repository.Adapter.GetEntities(request);

            ItemsCount = result.TotalCount;

            // Ids are captured before SetEntities replaces Content, so items that were
            // multi-selected stay selected if they appear in the new page.
            var multiSelectedItems = Content
                .Where(i => i.IsMultiSelected)
                .Select(i => i.Id)
                .ToList();

            // Select is deferred, so targetModel is filled only while SetEntities enumerates the
            // sequence and is read only after SetEntities returns.
            SetEntities(result.Entities
                .Select(e => {
                    RepositoryEntityViewModel model = ViewModelFromEntity(e);

                    if (model.Id == targetId)
                    {
                        targetModel = model;
                    }

                    if (multiSelectedItems.Contains(model.Id))
                    {
                        model.IsMultiSelected = true;
                    }

                    return model;
                }));

            // No selection is raised when the entity is not in the returned page.
            if (clearSelection && targetModel != null)
            {
                SelectItemInteraction.Raise(targetModel);
            }
        }

        /// <summary>
        /// Resets the view, then either lists all repositories when the id is null or shows a
        /// repository folder. It connects first when the repository changed, an update is forced,
        /// or the current repository is locked, and then derives ContentType and refreshes
        /// commands. Cancellation, a connection canceled by the user and an unpublished connection
        /// end silently; other errors are shown and logged.
        /// </summary>
        private async Task SelectFolder(RepositoryFolderSelectedMessage message)
        {
            try
            {
                // CleanupModel empties Content first, so the following requests start at offset 0.
                CleanupModel();

                repositoryId = message.RepositoryId;

                if (repositoryId == null)
                {
                    ContentType = ExplorerContentType.AllRepositories;
                    await LoadRepositoriesContent();
                }
                else
                {
                    bool needLoadContent = true;

                    // With the same unlocked repository open and another folder id, only that
                    // folder is fetched; a different repository id goes through
                    // ConnectToRepository.
                    if (repositoryId != repository?.Id || message.ForceRepositoryUpdate || (repository != null && repository.IsLocked))
                    {
                        await ConnectToRepository(repositoryId, message.FolderId);

                        // A repository that is still locked or unlocking after connecting gets no
                        // folder and no content, and ContentType below becomes the locked or
                        // unlocking view.
                        if (repository.IsLocked || repository.IsUnlocking)
                        {
                            Folder = null;
                            needLoadContent = false;
                        }
                    }
                    else
                    {
                        FolderViewModel folder = null;

                        if (message.FolderId != null)
                        {
                            // A null FolderId means the repository root.
                            folder = mapper.Map<FolderViewModel>(await repository.Adapter.GetFolder(message.FolderId));
                        }

                        Folder = folder;
                    }

                    if (needLoadContent)
                    {
                        await LoadFolderContent();
                    }
                }

                // The branch order sets precedence: local wins over unlocking and unlocking over
                // locked, and only an unlocked remote repository gets the Repository type.
                if (repositoryId == null)
                {
                    ContentType = ExplorerContentType.AllRepositories;
                }
                else if (Repository.IsLocalRepository)
                {
                    ContentType = ExplorerContentType.RepositoryLocal;
                }
                else if (Repository.IsUnlocking)
                {
                    ContentType = ExplorerContentType.RepositoryUnlocking;
                }
                else if (Repository.IsLocked)
                {
                    ContentType = ExplorerContentType.RepositoryLocked;
                }
                else
                {
                    // When moving from the all-repositories list into a usable remote repository,
                    // the master menu is told which repository is now selected.
                    bool needInicialSelection = ContentType == ExplorerContentType.AllRepositories;
                    ContentType = ExplorerContentType.Repository;

                    if (needInicialSelection)
                    {
                        messenger.Publish(new MasterMenuItemSelectedMessage(this, repositoryId));
                    }
                }

                UpdateCommands();
            }
            catch (OperationCanceledException)
            {
            }
            catch (ConnectionCanceledByUserException)
            {
            }
            catch (ConnectionUnpublishedException)
            {
            }
            catch (Exception ex)
            {
                await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
                log.LogError("Unhandled exception in SelectFolder: {Ex}", ex);
            }
        }

        /// <summary>
        /// Double Click event.
        /// </summary>
        protected override async Task FolderDoubleClick()
        {
            if (selectedItem is RepositoryViewModel repository)
            {
                await SelectFolder(new RepositoryFolderSelectedMessage(this, repository.Id));
            }
            else if (selectedItem is FolderViewModel folder)
            {
                await SelectFolder(new RepositoryFolderSelectedMessage(this, folder.RepositoryId, folder.Id));
            }
        }

        #region Message Action Handlers

        /// <summary>
        /// Every call records itself as lastMessage, but only the call that flips
        /// folderSelectedFlag from 0 to 1 does any work. That call loops, processing its message
        /// and then the newest recorded one, until no newer message arrived. Example: if B and then
        /// C arrive while A is processed, C overwrites B, so only A and C are shown.
        /// </summary>
        private async void FolderSelectedAction(RepositoryFolderSelectedMessage message)
        {
            await semaphore.WaitAsync();
            lastMessage = message; // store the last message
            semaphore.Release();

            // CompareExchange returns the old value, so 1 means a processing loop is already
            // active.
            if (1 == Interlocked.CompareExchange(ref folderSelectedFlag, 1, 0))
            {
                return; // if it's running, we only save last message
            }

            // we send all saved messages except the last. 
            // Cost it is small because equal message was filtered early by ExplorerCoordinator
            do
            {
                using (await AppWaitState.CreateWaitState(appWaitStateManager))
                {
                    await SelectFolder(message);
                }

                await semaphore.WaitAsync(); // waits for update lastMessage in another thread
                RepositoryFolderSelectedMessage tmpMessage = lastMessage;
                semaphore.Release();

                // This is a reference comparison: any message recorded later differs, even if it
                // names the same folder.
                if (message != tmpMessage)
                {
                    message = tmpMessage;
                    continue;
                }

                // The flag goes back to 0 only once no newer message was seen.
                Interlocked.CompareExchange(ref folderSelectedFlag, 0, 1);
                break;
            }
            while (true);
        }

        /// <summary>
        /// Locking the repository that is being checked out cancels that checkout through the base
        /// class token source.
        /// </summary>
        private void RepositoryLockedAction(RepositoryLockedMessage message)
        {
            if (checkoutRepositoryId == message.RepositoryId)
            {
                checkoutTokenSource?.Cancel();
            }
        }

        /// <summary>
        /// Clears the unlocking flag of the unlocked repository without changing ContentType, then
        /// reloads the repository list if it is shown. When no repository is selected, it runs
        /// SelectFolder for the list again so view state and commands are rebuilt.
        /// </summary>
        private async void RepositoryUnlockedAction(RepositoryUnlockedMessage message)
        {
            UpdateRepositoryUnlockingStatus(message.RepositoryId, false, false);

            if (ContentType == ExplorerContentType.AllRepositories)
            {
                await LoadRepositoriesContent();

                if (repositoryId == null)
                {
                    await SelectFolder(new RepositoryFolderSelectedMessage(this, null));
                }
            }
        }

        /// <summary>
        /// Marks the repository as unlocking and, if it is the selected one, switches to the
        /// unlocking view.
        /// </summary>
        private void RepositoryUnlockingStartedAction(RepositoryUnlockingStartedMessage message)
        {
            UpdateRepositoryUnlockingStatus(message.RepositoryId, true);
        }

        /// <summary>
        /// Unlocking ended without success, so the selected repository goes back to the locked
        /// view.
        /// </summary>
        private void RepositoryUnlockingCanceledAction(RepositoryUnlockingCanceledMessage message)
        {
            UpdateRepositoryUnlockingStatus(message.RepositoryId, false);
        }

        /// <summary>
        /// In the list view the matching item in Content is updated, otherwise the shown repository
        /// is. Passing updateType=false leaves ContentType as it is.
        /// </summary>
        private void UpdateRepositoryUnlockingStatus(string id, bool unlockingStarted, bool updateType = true)
        {
            if (updateType && repositoryId == id)
            {
                ContentType = unlockingStarted ? ExplorerContentType.RepositoryUnlocking : ExplorerContentType.RepositoryLocked;
            }

            var repository = ContentType == ExplorerContentType.AllRepositories ? Content.FirstOrDefault(r => r.Id == id) as RepositoryViewModel : this.repository;

            if (repository != null)
            {
                repository.IsUnlocking = unlockingStarted;

                if (ContentType == ExplorerContentType.AllRepositories)
                {
                    // Assigning the item back to its own index raises a replace notification, so
                    // the bound row redraws with the new flag.
                    Content[Content.IndexOf(repository)] = repository;
                }
            }
        }

        #endregion

        #region Action Handlers (Commands)

        /// <summary>
        /// Re-evaluates can-execute for this class's commands before the base class does the same
        /// for its own; called after navigation and on copy/paste changes.
        /// </summary>
        protected override void UpdateCommands()
        {
            ConnectToRepositoryCommand.RaiseCanExecuteChanged();
            UnlockRepositoryCommand.RaiseCanExecuteChanged();
            CreateRdpSecretCommand.RaiseCanExecuteChanged();
            CreateSshSecretCommand.RaiseCanExecuteChanged();
            CreateFolderCommand.RaiseCanExecuteChanged();

            base.UpdateCommands();
        }

        /// <summary>
        /// Maps the provider's repository, connects it off the UI thread and fetches the target
        /// folder unless the repository is locked. Repository and Folder are assigned after the
        /// await, back on the calling context. A locked repository is assigned unconnected with a
        /// null folder.
        /// </summary>
        private async Task ConnectToRepository(string repositoryId, string folderId)
        {
            RepositoryViewModel repository = null;
            FolderViewModel folder = null;

            await Task.Run(async () =>
            {
                repository = mapper.Map<RepositoryViewModel>(repositoriesProvider.GetRepository(repositoryId));

                if (!repository.IsLocked)
                {
                    await repository.ConnectToRepository();

                    if (folderId != null)
                    {
                        folder = mapper.Map<FolderViewModel>(await repository.Adapter.GetFolder(folderId));
                    }
                }
            });

            Repository = repository;
            Folder = folder;
        }

        /// <summary>
        /// Fetches connection types (Secret Server only), the first page and the breadcrumb on a
        /// pool thread, then fills ItemsCount, FolderParents and Content. The first connection type
        /// becomes the filter before the page is requested, so CreateRequest includes it.
        /// </summary>
        private async Task LoadFolderContent()
        {
            List<RepositoryEntityViewModel> items = null;
            List<RepositoryEntityViewModel> parents = null;
            List<SecretRepositoryEntityConnectionType> contentTypes = null;
            int total = 0;

            await Task.Run(async () =>
            {
                if (repository.IsSecretServerRepository)
                {
                    contentTypes = await repository.Adapter.GetEntitiesConnectionTypes().ConfigureAwait(false);

                    if (contentTypes != null)
                    {
                        // The field is assigned directly, bypassing the CurrentConnectionType
                        // setter and its reload, and the change is announced by hand.
                        currentConnectionType = contentTypes.FirstOrDefault();
                        await RaisePropertyChanged(nameof(CurrentConnectionType));
                        ConnectionTypes = contentTypes;
                    }
                }

                (items, total) = await GetRepositoryFolderContent().ConfigureAwait(false);
                parents = await LoadDataParents().ConfigureAwait(false);
            });

            ItemsCount = total;
            FolderParents.Clear();
            parents.ForEach(i => FolderParents.Add(i));
            SetEntities(items);
        }

        /// <summary>
        /// Loads the first page of the repository list, marks the entries the provider reports as
        /// unlocking, shows them with an empty breadcrumb and clears Repository. Any exception ends
        /// the method without a message.
        /// </summary>
        private async Task LoadRepositoriesContent()
        {
            List<RepositoryEntityViewModel> items = null;
            int total = 0;

            try
            {
                await Task.Run(async () =>
                {
                    (items, total) = await GetRepositoriesContent();
                });

                ItemsCount = total;

                foreach (var item in items)
                {
                    if (item is RepositoryViewModel repositoryModel)
                    {
                        // ContainsRepository is checked first, so an id the provider does not know
                        // is never passed to GetRepository.
                        repositoryModel.IsUnlocking = repositoriesProvider.ContainsRepository(item.Id) && repositoriesProvider.GetRepository(item.Id).IsUnlocking;
                    }
                }

                SetEntities(items);
                FolderParents.Clear();
                Repository = null;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds the request for the next 30 entities, with Offset equal to the number already
        /// loaded. Filtering inside a folder also searches subfolders, and at the repository root
        /// only secrets are returned. Example: 60 items loaded, a folder open and a filter set give
        /// Offset 60, IncludeSubfolders true and ReturnSecretsOnly false.
        /// </summary>
        protected override GetEntitiesRequest CreateRequest()
        {
            return new GetEntitiesRequest
            {
                Offset = Content.Count,
                PageSize = 30,
                Folder = Folder?.SecretFolder,
                FilterText = textForFiltering,
                IncludeSubfolders = Folder != null && !string.IsNullOrEmpty(textForFiltering),
                ReturnSecretsOnly = Folder == null,
                SortColumn = sortColumn,
                SortDirection = sortDirection,
                ConnectionType = currentConnectionType
            };
        }

        /// <summary>
        /// Uses the same paging for the repository list, mapping each repository to a
        /// RepositoryViewModel, and returns the page with the provider's total.
        /// </summary>
        private async Task<Tuple<List<RepositoryEntityViewModel>, int>> GetRepositoriesContent()
        {
            var request = new GetRepositoriesRequest
            {
                Offset = Content.Count,
                PageSize = 30,
                FilterText = textForFiltering,
                SortColumn = sortColumn,
                SortDirection = sortDirection
            };

            var result = await repositoriesProvider.GetRepositories(request).ConfigureAwait(false);

            return new Tuple<List<RepositoryEntityViewModel>, int>(mapper.Map<IEnumerable<RepositoryViewModel>>(result.Repositories).ToList<RepositoryEntityViewModel>(), result.TotalCount);
        }

        /// <summary>
        /// Requests one page from the adapter, converts each entity with ViewModelFromEntity and
        /// returns it with the adapter's total.
        /// </summary>
        private async Task<Tuple<List<RepositoryEntityViewModel>, int>> GetRepositoryFolderContent()
        {
            var request = CreateRequest();
            var result = await repository.Adapter.GetEntities(request).ConfigureAwait(false);

            return new Tuple<List<RepositoryEntityViewModel>, int>(result.Entities.Select(e => ViewModelFromEntity(e)).ToList(), result.TotalCount);
        }

        //Load the folder and all parent folders up to the root
        private async Task<List<RepositoryEntityViewModel>> LoadDataParents()
        {
            // Folders are pushed from the open folder up to the root, and the repository is pushed
            // last, so popping yields the repository first and the open folder last. Example:
            // folder C inside B inside A gives [repository, A, B, C].
            Stack<RepositoryEntityViewModel> stackParentsFolder = new Stack<RepositoryEntityViewModel>();
            List<RepositoryEntityViewModel> parentsList = new List<RepositoryEntityViewModel>();

            string parentFolderId = Folder?.SecretFolder?.ParentFolderId;

            if (Folder != null)
            {
                stackParentsFolder.Push(Folder);
            }

            //Load parents folder
            while (parentFolderId != null)
            {
                // One adapter call is made per ancestor; the loop ends at a folder with no parent
                // id.
                var tmpFolder = await repository.Adapter.GetFolder(parentFolderId).ConfigureAwait(false);
                parentFolderId = tmpFolder.ParentFolderId;
                var tmpFolderModel = mapper.Map<FolderViewModel>(tmpFolder);
                stackParentsFolder.Push(tmpFolderModel);
            }
             
            //Insert repository as parent folder
            stackParentsFolder.Push(repository);
             
            //Fill with all selected folders
            while (stackParentsFolder.Count > 0)
            {
                parentsList.Add(stackParentsFolder.Pop());
            }

            return parentsList;

        }
        #endregion

        #region Helpers

        /// <summary>
        /// Resets sorting to the default column ascending, drops filter text, connection types and
        /// both collections, and tells the view to reset grid state. It runs before a new location
        /// loads, so requests start at offset 0 without a stale filter.
        /// </summary>
        private void CleanupModel()
        {
            ItemsCount = 0;
            sortColumn = DefaultSortColumn;
            NeedToSelectLoadingItems = false;
            sortDirection = ListSortDirection.Ascending;
            currentConnectionType = null;
            connectionTypes = null;
            FolderParents.Clear();
            Content.Clear();
            textForFiltering = "";
            RaisePropertyChanged(nameof(TextForFiltering));
            ResetGridSortAndSelectionSettingsInteraction.Raise(new ResetGridSortAndSelectionSettingsRequest());
        }

        /// <summary>
        /// Creates a folder under the open folder, or at the repository root when none is open. It
        /// then reloads the page positioned on the new folder and publishes
        /// ExplorerFolderCreatedMessage with the repository and folder ids.
        /// </summary>
        private async void CreateFolderAction()
        {
            try
            {
                var newFolder = new SecretFolder
                {
                    SecretRepositoryId = repository.Id,
                    ParentFolderId = Folder?.Id
                };

                // Creation happens before the wait state opens; only the reload and the publish
                // run inside it.
                var createdFolder = await ContentManager.CreateFolder(newFolder);

                using (await AppWaitState.CreateWaitState(appWaitStateManager))
                {
                    await ReloadContentToShowEntity(createdFolder);

                    var message = new ExplorerFolderCreatedMessage(this, repository.Id, createdFolder.Id);

                    messenger.Publish(message);
                }
            }
            catch (OperationCanceledException)
            {

            }
            catch (Exception ex)
            {
                await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
                log.LogError("Unhandled exception in DeleteSecret: {Ex}", ex);
            }
        }

        /// <summary>
        /// On focus the app menu's slots point to this pane's commands. On losing focus they are
        /// cleared, except CreateSecretCommand, which stays set.
        /// </summary>
        private void FocusChangedAction(bool isFocus)
        {
            if (isFocus)
            {
                sharedCommands.CreateFolderCommand = CreateFolderCommand;
                sharedCommands.DeleteSelectedItemCommand = DeleteSelectedItemCommand;
                sharedCommands.CutCommand = CutCommand;
                sharedCommands.CopyCommand = CopyCommand;
                sharedCommands.PasteCommand = PasteCommand;
                sharedCommands.CreateSecretCommand = CreateSecretCommand; 
            }
            else
            {
                sharedCommands.CreateFolderCommand = null;
                sharedCommands.DeleteSelectedItemCommand = null;
                sharedCommands.CutCommand = null;
                sharedCommands.CopyCommand = null;
                sharedCommands.PasteCommand = null;
                sharedCommands.CreateSecretCommand = CreateSecretCommand; //there should be alway
            }
        }

        /// <summary>
        /// Handles a breadcrumb click. It returns at once while a coalesced selection is running
        /// (folderSelectedFlag is read without change) or another click is being handled
        /// (folderClickFlag is already 1). Otherwise it opens the clicked repository or folder and
        /// then releases folderClickFlag.
        /// </summary>
        private async void ParentClickAction(object obj)
        {
            // We need to run only one SelectFolder process at a time. Other clicks are ignored until it is finished
            if (1 == Interlocked.CompareExchange(ref folderSelectedFlag, 0, 0) || 1 == Interlocked.CompareExchange(ref folderClickFlag, 1, 0))
                return;

            using (await AppWaitState.CreateWaitState(appWaitStateManager))
            {
                if (obj is RepositoryViewModel repository)
                {
                    await SelectFolder(new RepositoryFolderSelectedMessage(this, repository.Id));
                }
                else if (obj is FolderViewModel folder)
                {
                    await SelectFolder(new RepositoryFolderSelectedMessage(this, folder.RepositoryId, folder.Id));
                }
            }
            Interlocked.CompareExchange(ref folderClickFlag, 0, 1);
        }

        /// <summary>
        /// Places the new secret in the shown repository and open folder (the root when Folder is
        /// null), creates it through ContentManager and reloads the page around it. Cancellation
        /// ends silently, and other errors are shown and logged.
        /// </summary>
        private async Task CreateSecret(Secret secret)
        {
            try
            {
                secret.SecretRepositoryId = Repository.Id;
                secret.ParentFolderId = Folder?.Id;
                var createdSecret = await ContentManager.CreateSecret(secret);

                using (await AppWaitState.CreateWaitState(appWaitStateManager))
                {
                    await ReloadContentToShowEntity(createdSecret);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
                log.LogError("Unhandled exception in CreateSecret: {Ex}", ex);
            }
        }

        /// <summary>
        /// The repository and folder ids are filled in by CreateSecret.
        /// </summary>
        private async void CreateRdpSecretAction()
        {
            await CreateSecret(new RdpSecret()).ConfigureAwait(false);
        }

        /// <summary>
        /// The ids set in this initializer are assigned again by CreateSecret.
        /// </summary>
        private async void CreateSshSecretAction()
        {
            if (Repository != null) //teoreticky, menu je disabled..
            {
                var newSecret = new SshSecret
                {
                    SecretRepositoryId = Repository.Id,
                    ParentFolderId = Folder?.Id
                };

                await CreateSecret(newSecret).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Enabled when the current location is a repository, or when the selected list item is a
        /// locked repository.
        /// </summary>
        private bool CanUnlockRepository()
        {
            return repositoryId != null || selectedItem is RepositoryViewModel { IsLocked: true };
        }

        /// <summary>
        /// Moves one entity or a list of entities into the selected folder, or into the open folder
        /// when no folder is selected. When the target is the open folder, the page is reloaded
        /// around one moved item. When moved items came from the open folder, the list is reloaded
        /// from scratch. A cut message is published only when folders were involved.
        /// </summary>
        private async void MoveToSelectedAction(object content)
        {
            try
            {
                var sourceItems = new List<SecretRepositoryEntity>();
                if (content is RepositoryEntityViewModel rvm)
                {
                    sourceItems.Add(rvm.Entity);
                }
                else if (content is List<RepositoryEntityViewModel> rvml)
                {
                    sourceItems.AddRange(rvml.Select(m => m.Entity));
                }

                if (sourceItems.Any())
                {
                    using (await AppWaitState.CreateWaitState(appWaitStateManager))
                    {
                        var destination = selectedItem as FolderViewModel ?? Folder;
                        var entities = (await Task.Run(() => ContentManager.MoveItems(destination?.SecretFolder, sourceItems))).ToList();

                        if (destination == Folder)
                        {
                            // Ordering by a bool puts false first, so secrets come before folders;
                            // secrets a and b with folder z pick b.
                            SecretRepositoryEntity me = entities
                                .OrderBy(e => e is SecretFolder) // non-folders first
                                .ThenByDescending(e => e.Name) // then by name, descending
                                .FirstOrDefault(); // select the first one

                            await ReloadContentToShowEntity(me);
                        }
                        else if (sourceItems.Any(i => i.ParentFolderId == Folder?.Id))
                        {
                            // celkovy reload
                            isLoading = true;
                            // Content is emptied so the reload requests offset 0, and isLoading is
                            // reset in finally.
                            Content.Clear();
                            await UpdateContent(false); 
                        }

                        // Moved source folders are reported as deleted and returned folders as
                        // added or updated.
                        var message = new ExplorerBulkCommandCompletedMessage(this, repository.Id, ItemCommandType.Cut);
                        message.DeletedFolders = sourceItems.OfType<SecretFolder>().ToList();
                        message.AddedOrUpdatedFolders = entities.OfType<SecretFolder>().ToList();
                        if (message.HasFolders)
                        {
                            messenger.Publish(message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
            }
            finally
            {
                isLoading = false;
            }
        }

        /// <summary>
        /// Duplicate needs a selected secret and IgnoreSelection to be true.
        /// </summary>
        private bool CanDuplicateSelectedItem()
        {
            return selectedItem is SecretViewModel && IgnoreSelection;
        }

        /// <summary>
        /// Duplicates the selected secret through ContentManager and reloads the page so the copy
        /// is selected; errors are shown to the user.
        /// </summary>
        private async void DuplicateAction()
        {
            try
            {
                using (await AppWaitState.CreateWaitState(appWaitStateManager))
                {
                    if (selectedItem is SecretViewModel svm)
                    {
                        var secret = await ContentManager.DuplicateSecret(svm.Secret);
                        await ReloadContentToShowEntity(secret);
                    }
                }
            }
            catch (Exception ex)
            {
                await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
            }
        }

        /// <summary>
        /// Unlocks the locked repository selected in the list, or else the repository of the
        /// current location, and opens it only if the provider then reports it unlocked. Example:
        /// list view with locked repository R selected gives id R; repository view with no
        /// repository selected gives repositoryId.
        /// </summary>
        private async void UnlockRepositoryAction()
        {
            var repository = selectedItem as RepositoryViewModel;

            var id = repository != null && repository.IsLocked ? repository.Id : repositoryId;

            if (id != null)
            {
                if (repository != null)
                {
                    // The unlocking flag is shown on the list item at once, before the unlock call
                    // finishes.
                    repository.IsUnlocking = true;
                }

                await configurationManager.UnlockRepository(id);

                if (!repositoriesProvider.GetRepository(id).IsLocked)
                {
                    await SelectFolder(new RepositoryFolderSelectedMessage(this, id));
                }
            }
        }

        /// <summary>
        /// Works like UnlockRepositoryAction but for the shown Repository. It marks the repository
        /// as unlocking and notifies the view before asking configurationManager to unlock, then
        /// navigates to it once it is unlocked.
        /// </summary>
        private async void ConnectToRepositoryAction()
        {
            var currentRepository = Repository;
            var id = currentRepository != null && currentRepository.IsLocked ? currentRepository.Id : repositoryId;

            if (id != null)
            {
                Repository.IsUnlocking = true;
                await RaisePropertyChanged(nameof(Repository));

                await configurationManager.UnlockRepository(id);

                if (!repositoriesProvider.GetRepository(id).IsLocked)
                {
                    await SelectFolder(new RepositoryFolderSelectedMessage(this, id));
                }
            }
        }

        /// <summary>
        /// Reacts only when a local repository is shown, selecting the same repository and folder
        /// again so the view is reset and reloaded.
        /// </summary>
        private async void ClearLocalCredentials(ClearLocalCredentialsMessage obj)
        {
            if (repository != null && repository.IsLocalRepository)
            {
                using (await AppWaitState.CreateWaitState(appWaitStateManager))
                {
                    await SelectFolder(new RepositoryFolderSelectedMessage(this, repository.Id, Folder?.Id));
                }
            }
        }

        #endregion

        /// <summary>
        /// Removes every messenger subscription created in the constructor; messages keep reaching
        /// this view model until Close runs.
        /// </summary>
        public override void Close()
        {
            messenger.Unsubscribe<RepositoryLockedMessage>(repositoryLockedMessageToken);
            messenger.Unsubscribe<RepositoryUnlockedMessage>(repositoryUnlockedMessageToken);
            messenger.Unsubscribe<ClearLocalCredentialsMessage>(clearLocalCredentialsMessageToken);
            messenger.Unsubscribe<CopyPasteCommandChangedMessage>(copyPasteCommandChangedMessageToken);
            messenger.Unsubscribe<RepositoryFolderSelectedMessage>(repositoryFolderSelectedMessageToken);
            messenger.Unsubscribe<RepositoryUnlockingStartedMessage>(repositoryUnlockingStartedMessageToken);
            messenger.Unsubscribe<RepositoryUnlockingCanceledMessage>(repositoryUnlockingCanceledMessageToken);
        }
    }
}
