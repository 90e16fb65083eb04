/*
 * Drives a tree view of secret repositories and their folders: it tracks which node or nodes are
 * selected, works out from that selection which actions may run, and exposes those actions as
 * MvvmCross commands for the view to bind. The constructor ties each command to a Can* flag or
 * predicate, hands three secret-creation commands to the shared command manager, and subscribes on
 * the main thread to messages about storage, repositories, folders, imports and copy/paste.
 * Selection has two modes: setting SelectedNode switches to single-node mode and setting
 * SelectedItems switches to multi-select. Either setter reruns UpdatePossibilities, which
 * recomputes the flags from the current mode and the repositoriesIndex lookup and then calls
 * UpdateCommands.
 */
using AutoMapper;
using Dratanor.ConnectionManager.Common;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Interfaces.FavoriteSecrets;
using Dratanor.ConnectionManager.Common.Interfaces.Repository;
using Dratanor.ConnectionManager.Common.Messages;
// using Dratanor.ConnectionManager.Core.CommandLine; (no part holds it; a namespace of this name would hide another one or a type the file names)
using Dratanor.ConnectionManager.Core.Dialogs;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Extensions;
using Dratanor.ConnectionManager.Core.Interactions;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.Messages;
using Dratanor.ConnectionManager.Core.Repositories.Local;
using Dratanor.ConnectionManager.Core.Tabs;
// using Dratanor.ConnectionManager.Core.Tabs.ConnectionSettings; (no part holds it; a namespace of this name would hide another one or a type the file names)
using Dratanor.ConnectionManager.Core.Tabs.OperationStepsTab;
// using Dratanor.ConnectionManager.Core.Tabs.Ssh; (no part holds it; a namespace of this name would hide another one or a type the file names)
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using Dratanor.ConnectionManager.LocalStorage;
using Dratanor.ConnectionManager.SecretServer;
using Dratanor.ConnectionManager.SecretServer.Messages;
using Dratanor.ConnectionManager.SecureStrings;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Dratanor.ConnectionManager.Core.ViewModels
{
    public sealed partial class RepositoriesViewModel : ViewModelBase<DummyRequest>
    {
        #region [ Private ]
        /// <summary>
        /// Services injected through the constructor; being readonly, none can be reassigned once
        /// construction finishes.
        /// </summary>
        private readonly IMvxNavigationService navigationService;
        private readonly ISecretRepositoriesProvider secretRepositoriesProvider;
        private readonly IMapper mapper;
        private readonly IMvxMessenger messenger;
        /// <summary>
        /// Each subscription token is kept in a field for the object's lifetime, because MvvmCross
        /// messenger subscriptions are weakly referenced by default and stop delivering once their
        /// token is collected.
        /// </summary>
        private readonly MvxSubscriptionToken masterMenuItemSelectedMessageToken;
        private readonly MvxSubscriptionToken explorerRefreshedFolderMessageToken;
        private readonly MvxSubscriptionToken explorerSelectedFolderMessageToken;
        private readonly MvxSubscriptionToken explorerCreatedFolderMessageToken;
        private readonly MvxSubscriptionToken explorerDeletedFolderMessageToken;
        private readonly MvxSubscriptionToken explorerRenamedFolderMessageToken;
        private readonly MvxSubscriptionToken localStorageLoadedMessageToken;
        private readonly MvxSubscriptionToken localStorageUnloadedMessageMessageToken;
        private readonly MvxSubscriptionToken repositoryUnlockedMessageToken;
        private readonly MvxSubscriptionToken repositoryCreatedMessageToken;
        private readonly MvxSubscriptionToken repositoryLockedMessageToken;
        private readonly MvxSubscriptionToken repositoryUnlockingStartedMessageToken;
        private readonly MvxSubscriptionToken repositoryUnlockingCanceledMessageToken;
        private readonly MvxSubscriptionToken repositoryConnectionSettingsChangedMessageToken;
        private readonly IExportImportLocalStorage exportImportLocalStorage;
        private readonly Managers.ISessionManager sessionManager;
        private readonly IAppSettings appSettings;
        private readonly MvxSubscriptionToken repositoryDeletedMessageToken;
        private readonly MvxSubscriptionToken signinCanceledMessageToken;
        private readonly MvxSubscriptionToken clearLocalCredentialsMessageToken;
        private readonly MvxSubscriptionToken importCompletedMessageToken;
        private readonly MvxSubscriptionToken bulkCommandCompletedMessageToken;
        private readonly MvxSubscriptionToken copyPasteCommandChangedMessageToken;

        private readonly IAppMenuSharedCommandManager sharedCommands;
        private readonly IErrorProcessingManager errorProcessingManager;
        private readonly IConfigurationManager configurationManager;
        private readonly IUserSettingsProvider userSettingsProvider;
        private readonly IAppWaitStateManager appWaitStateManager;
        private readonly ILocalization localization;
        private readonly ILogger<RepositoriesViewModel> log;
        private readonly ICopyPasteManager copyPasteManager;
        private readonly ISecretGroupManager secretGroupManager;

        private int dataLoadFlag = 0;
        /// <summary>
        /// Backing list for Repositories; assigning it through the property raises the change
        /// notification the view depends on.
        /// </summary>
        private MvxObservableCollection<RepositoryViewModel> repositories;
        private RepositoryEntityViewModel selectedNode;
        /// <summary>
        /// Maps a repository id to its view model; UpdatePossibilities and ContentManager use it to
        /// find the repository that owns a selected folder, keyed by the folder's RepositoryId.
        /// </summary>
        private Dictionary<string, RepositoryViewModel> repositoriesIndex;
        private IFavoriteSecretsProvider favoriteSecretsProvider;
        private bool isAppInLockedMode;
        /// <summary>
        /// Nodes of a multi-selection; read only while ignoreSelection is false, and then its first
        /// element decides what the Can* flags allow.
        /// </summary>
        private List<RepositoryEntityViewModel> selectedItems;
        /// <summary>
        /// True means single-node mode, where the flags come from selectedNode; it starts true so
        /// the view model is in single-node mode before any selection arrives.
        /// </summary>
        private bool ignoreSelection = true;
        #endregion

        #region [ Constructors ]
        public RepositoriesViewModel(IMvxNavigationService navigationService, IMvxMessenger messenger, ISecretRepositoriesProvider secretRepositoriesProvider, IMapper mapper, IAppMenuSharedCommandManager sharedCommands, IErrorProcessingManager errorProcessingManager, IConfigurationManager configurationManager, IAppSettings appSettings, IAppWaitStateManager appWaitStateManager, IUserSettingsProvider userSettingsProvider, IExportImportLocalStorage exportImportLocalStorage, ISessionManager sessionManager, ILoggerFactory logProvider, IFavoriteSecretsProvider favoriteSecretsProvider, ILocalization localization, ICopyPasteManager copyPasteManager,ISecretGroupManager secretGroupManager)
        {
            this.navigationService = navigationService;
            this.secretRepositoriesProvider = secretRepositoriesProvider;
            this.mapper = mapper;
            this.messenger = messenger;
            this.sharedCommands = sharedCommands;
            this.errorProcessingManager = errorProcessingManager;
            this.configurationManager = configurationManager;
            this.appWaitStateManager = appWaitStateManager;
            this.userSettingsProvider = userSettingsProvider;
            this.exportImportLocalStorage = exportImportLocalStorage;
            this.appSettings = appSettings;
            this.localization = localization;

            log = logProvider.CreateLogger<RepositoriesViewModel>();
            this.favoriteSecretsProvider = favoriteSecretsProvider;
            this.copyPasteManager = copyPasteManager;
            this.sessionManager = sessionManager;
            this.secretGroupManager = secretGroupManager;

            // Commands built without a predicate can always execute; the others re-read their Can*
            // property each time MvvmCross asks whether they can run, so they follow the latest
            // UpdatePossibilities result.
            ViewLoadedCommand = new MvxCommand<object>(ViewLoadedAction);
            SelectNodeCommand = new MvxCommand<object>(OnSelectedItemChanged);
            ReloadExplorerCommand = new MvxCommand(ReloadExplorerAction);
            FocusChangedCommand = new MvxCommand<bool>(FocusChangedAction);
            CreateFolderCommand = new MvxCommand(CreateFolderAction, () => CanAdd);
            DeleteFolderCommand = new MvxCommand(DeleteFolderAction, () => CanModify);
            CreateRdpSecretCommand = new MvxCommand(CreateRdpSecret, () => CanAdd);
            CreateSshSecretCommand = new MvxCommand(CreateSshSecretAction, () => CanAdd);
            // Unlock and refresh use method predicates rather than the Can* flags, so their
            // availability is decided outside UpdatePossibilities.
            UnlockRepositoryCommand = new MvxCommand(UnlockRepositoryAction, CanUnlockRepository);
            RefreshRepositoryCommand = new MvxCommand(RefreshRepositoryAction, CanRefreshRepository);
            MoveToSelectedCommand = new MvxCommand<object>(MoveToSelectedAction, _ => CanAdd);
            ExportSelectedItemCommand = new MvxCommand(ExportSelectedAction, () => CanAdd);
            EditFolderCommand = new MvxCommand(EditFolderAction, () => CanModify);
            
            // Each import command runs the same ImportFromFile routine with a different
            // ImportFileType and, like the other creation actions, is enabled only while CanAdd is
            // true.
            ImportFromJsonCommand = new MvxCommand(() => ImportFromFile(ImportFileType.Json), () => CanAdd);
            ImportFromCsvCommand = new MvxCommand(() => ImportFromFile(ImportFileType.Csv), () => CanAdd);
            ImportFromRdpCommand = new MvxCommand(() => ImportFromFile(ImportFileType.Rdp), () => CanAdd);
            ImportFromRdcManCommand = new MvxCommand(() => ImportFromFile(ImportFileType.RdcProject), () => CanAdd);
            ImportFromDevolutionsCommand  = new MvxCommand(() => ImportFromFile(ImportFileType.DevolutionsRemoteDesktopManagerConnectionsFile), () => CanAdd);

            ConnectCommand = new MvxCommand(ConnectAction, CanConnect);
            // SSH group creation shares ConnectCommand's CanConnect check, so both commands are
            // enabled under the same conditions.
            CreateSshGroupCommand = new MvxCommand(CreateSshGroupAction, CanConnect);
            
            // Copy and cut share CanCopy, so both need a folder in a local repository as the
            // deciding node; paste also needs data held by copyPasteManager.
            CopyCommand = new MvxCommand(CopyAction, () => CanCopy);
            CutCommand = new MvxCommand(CutAction, () => CanCopy);
            PasteCommand = new MvxCommand(PasteAction, () => CanPaste);
            CreateSecretCommand = new MvxCommand(CreateSecretAction, () => CanCreateSecret);
            // One FavoriteSelectedNodes routine serves both commands, passed true for adding and
            // false for removing, each gated by its own flag; the async lambda means Execute
            // returns at the first await.
            AddFavoriteCommand = new MvxCommand(async () => await FavoriteSelectedNodes(true), () => CanFavorite);
            RemoveFavoriteCommand = new MvxCommand(async () => await FavoriteSelectedNodes(false), () => CanUnfavorite);

           
            // The shared command manager receives these exact command instances, so anything that
            // invokes them through it gets the same action and the same CanAdd or CanCreateSecret
            // gating as this view model.
            sharedCommands.CreateRdpSecretInRepositoryTreeCommand = CreateRdpSecretCommand;
            sharedCommands.CreateSshSecretInRepositoryTreeCommand = CreateSshSecretCommand;
            sharedCommands.CreateSecretCommand = CreateSecretCommand;

            // Interactions let the view model ask the bound view to select or expand a tree node,
            // or to update command state, without holding a reference to the view.
            SelectTreeViewNodeInteraction = new MvxInteraction<SelectTreeViewNodeRequest>();
            ExpandTreeViewNodeInteraction = new MvxInteraction<ExpandTreeViewNodeRequest>();
            UpdateCommandsInteraction = new MvxInteraction<UpdateCommandsRequest>();
            // Every handler is registered with SubscribeOnMainThread so it runs on the UI thread,
            // where it can touch bound collections and properties.
            localStorageLoadedMessageToken =  messenger.SubscribeOnMainThread<LocalStorageLoadedMessage>(_ => OnLocalStorageLoaded());
            localStorageUnloadedMessageMessageToken = messenger.SubscribeOnMainThread<LocalStorageUnloadedMessage>(LocalStorageUnloadedAction);
            explorerCreatedFolderMessageToken = messenger.SubscribeOnMainThread<ExplorerFolderCreatedMessage>(ExplorerFolderCreatedAction);
            explorerDeletedFolderMessageToken = messenger.SubscribeOnMainThread<ExplorerFolderDeletedMessage>(ExplorerFolderDeletedAction);
            explorerRefreshedFolderMessageToken = messenger.SubscribeOnMainThread<ExplorerFolderRefreshedMessage>(OnExplorerFolderRefreshedMessageHandler);
            explorerSelectedFolderMessageToken = messenger.SubscribeOnMainThread<NavigateToFolderMessage>(OnNavigateToFolderMessageReceived);
            masterMenuItemSelectedMessageToken = messenger.SubscribeOnMainThread<MasterMenuItemSelectedMessage>(OnMasterMenuItemSelected);
            explorerRenamedFolderMessageToken = messenger.SubscribeOnMainThread<ExplorerFolderRenamedMessage>(OnExplorerFolderRenamedMessageHandler);
            repositoryCreatedMessageToken = messenger.SubscribeOnMainThread<RepositoryCreatedMessage>(OnRepositoryCreatedMessage);
            repositoryLockedMessageToken = messenger.SubscribeOnMainThread<RepositoryLockedMessage>(RepositoryLockedAction);
            repositoryUnlockingStartedMessageToken = messenger.SubscribeOnMainThread<RepositoryUnlockingStartedMessage>(RepositoryUnlockingStartedAction);
            repositoryUnlockingCanceledMessageToken = messenger.SubscribeOnMainThread<RepositoryUnlockingCanceledMessage>(RepositoryUnlockingCanceledAction);
            repositoryUnlockedMessageToken = messenger.SubscribeOnMainThread<RepositoryUnlockedMessage>(OnRepositoryUnlockedMessage);
            repositoryConnectionSettingsChangedMessageToken = messenger.SubscribeOnMainThread<RepositoryConnectionSettingsChangedMessage>(OnRepositoryConnectionSettingsChangedMessage);
            repositoryDeletedMessageToken = messenger.SubscribeOnMainThread<RepositoryDeletedMessage>(OnRepositoryDeletedMessage);
            signinCanceledMessageToken = messenger.SubscribeOnMainThread<SigninCanceledMessage>(SigninCanceledAction);
            clearLocalCredentialsMessageToken = messenger.SubscribeOnMainThread<ClearLocalCredentialsMessage>(ClearLocalCredentials);
            importCompletedMessageToken = messenger.SubscribeOnMainThread<ImportCompletedMessage>(OnImportCompletedMessageHandler);
            bulkCommandCompletedMessageToken = messenger.SubscribeOnMainThread<ExplorerBulkCommandCompletedMessage>(BulkCommandCompletedAction);
            // The message content is ignored; a copy/paste change only triggers UpdateCommands.
            copyPasteCommandChangedMessageToken= messenger.SubscribeOnMainThread<CopyPasteCommandChangedMessage>(m => UpdateCommands());
            // Assigned through the property rather than the field so the initial value also raises
            // a change notification for bound views.
            IsAppInLockedMode = appSettings.IsAppInLockedMode;
        }
        #endregion

        #region [ Properties ]
        public IMvxCommand ViewLoadedCommand { get; private set; }
        public IMvxCommand FocusChangedCommand { get; set; }
        public IMvxCommand SelectNodeCommand { get; private set; }
        public IMvxCommand ConnectCommand { get; private set; }
        public IMvxCommand CreateSshGroupCommand { get; private set; }
        public IMvxCommand ReloadExplorerCommand { get; private set; }
        public IMvxCommand CreateFolderCommand { get; private set; }
        public IMvxCommand DeleteFolderCommand { get; private set; } 
        public IMvxCommand CreateRdpSecretCommand { get; private set; }
        public IMvxCommand CreateSshSecretCommand { get; private set; }
        public IMvxCommand UnlockRepositoryCommand { get; private set; }
        public IMvxCommand RefreshRepositoryCommand { get; private set; }
        public IMvxCommand MoveToSelectedCommand { get; private set; }
        public IMvxCommand ExportSelectedItemCommand { get; set; }

        public IMvxCommand CreateSecretCommand { get; set; }
        public IMvxCommand EditFolderCommand { get; }
        public IMvxCommand ImportFromJsonCommand { get; }
        public IMvxCommand ImportFromCsvCommand { get; }
        public IMvxCommand ImportFromDevolutionsCommand { get; }
        public IMvxCommand ImportFromRdpCommand { get; }
        public IMvxCommand ImportFromRdcManCommand { get; }

        public IMvxCommand CopyCommand { get; set; }
        public IMvxCommand CutCommand { get; set; }
        public IMvxCommand PasteCommand { get; set; }
        public IMvxCommand AddFavoriteCommand { get; set; }
        public IMvxCommand RemoveFavoriteCommand { get; set; }
        public MvxInteraction<SelectTreeViewNodeRequest> SelectTreeViewNodeInteraction { get; private set; }
        public MvxInteraction<ExpandTreeViewNodeRequest> ExpandTreeViewNodeInteraction { get; private set; }
        public MvxInteraction<UpdateCommandsRequest> UpdateCommandsInteraction { get; private set; }

        public MvxObservableCollection<RepositoryViewModel> Repositories
        {
            get => repositories;
            // Replacing the collection raises a change for Repositories itself; edits inside an
            // MvxObservableCollection raise their own collection notifications.
            set
            {
                repositories = value;
                RaisePropertyChanged(nameof(Repositories));
            }
        }
        public RepositoryEntityViewModel SelectedNode
        {
            get => selectedNode;
            set
            {
                // The field is set before IgnoreSelection because that setter runs
                // UpdatePossibilities, which must see the new node; the property change is raised
                // only after the flags are updated.
                selectedNode = value;
                IgnoreSelection = true;
                RaisePropertyChanged(nameof(SelectedNode));
            }
        }

        public List<RepositoryEntityViewModel> SelectedItems
        {
            get => selectedItems; 
            set
            {
                selectedItems = value;
                // Switches to multi-select: with IgnoreSelection false, UpdatePossibilities takes
                // the first element of this list instead of selectedNode.
                IgnoreSelection = false;
                RaisePropertyChanged(nameof(SelectedItems)); 
            }
        }

        /// <summary>
        /// Plain auto-properties with no change notification; the command predicates built in the
        /// constructor read them lazily, and UpdatePossibilities writes them.
        /// </summary>
        public bool CanAdd { get; set; }
        public bool CanCopy { get; set; }
        public bool CanPaste { get; set; }
        public bool CanModify { get; set; }
        public bool CanFavorite { get; set; }
        public bool CanUnfavorite { get; set; }
        public bool CanCreateSecret { get; set; }
        /// <summary>
        /// Every assignment, even of an unchanged value, reruns UpdatePossibilities, which is how
        /// both selection setters refresh the flags.
        /// </summary>
        public bool IgnoreSelection { get => ignoreSelection; set { ignoreSelection = value; UpdatePossibilities(); } }

        public bool IsAppInLockedMode
        {
            get => isAppInLockedMode; set
            {
                isAppInLockedMode = value;
                RaisePropertyChanged(nameof(IsAppInLockedMode));
            }
        }

        /// <summary>
        /// Content manager for the single selected node: a folder resolves to its owning
        /// repository's manager through repositoriesIndex, so the folder's RepositoryId must be a
        /// key there, and an unlocked repository supplies its own.
        /// </summary>
        private IRepositoryContentManager ContentManager
        {
            get
            {
                if (selectedNode is FolderViewModel folder)
                {
                    return repositoriesIndex[folder.RepositoryId].ContentManager;
                }
                else if (selectedNode is RepositoryViewModel repository && !repository.IsLocked)
                {
                    return repository.ContentManager;
                }

                // A locked repository, a null selection or any other node type yields null, which
                // keeps CanCreateSecret false.
                return null;
            }
        }

        #endregion

        #region [ Methods ]
        /// <summary>
        /// Recomputes the Can* flags from the current selection mode, then refreshes the commands.
        /// Example: in single-node mode with a local repository selected, CanCopy and CanModify are
        /// false and CanAdd is true, so adding is possible but copying is not.
        /// </summary>
        public void UpdatePossibilities()
        {
            // Starts as the selected node viewed as a repository; it is null when a folder or
            // nothing is selected, and is replaced below when the deciding node is a folder.
            var repo = selectedNode as RepositoryViewModel;
            // The node that decides the flags: selectedNode in single-node mode, otherwise the
            // first of selectedItems, or null when that list is null or empty.
            var firstNode = ignoreSelection ? selectedNode : selectedItems?.FirstOrDefault();

            // For a folder, repo becomes the owning repository found by its RepositoryId; if the
            // id is absent, TryGetValue sets repo to null.
            if (firstNode is FolderViewModel folder)
            {
                repositoriesIndex.TryGetValue(folder.RepositoryId, out repo);
            }

            // Copy needs a folder as the deciding node and a local owning repository; repo is
            // dereferenced only after the folder check succeeds.
            CanCopy = firstNode is FolderViewModel && repo.IsLocalRepository;
            // Modifying, used by edit and delete, also needs single-node mode, so a
            // multi-selection never enables it.
            CanModify = CanCopy && ignoreSelection;
            // Adding is allowed on a modifiable folder or, in single-node mode, on any node whose
            // resolved repository is local, with a null repo counting as not local; in
            // multi-select mode CanAdd is therefore always false.
            CanAdd = CanModify || (ignoreSelection && (repo?.IsLocalRepository ?? false));
            // In single-node mode favoriting depends on the folder's own IsFavorite; in
            // multi-select it is offered when any selected item is not yet a favorite.
            // CanUnfavorite mirrors this, so a mixed selection enables both.
            CanFavorite = firstNode is FolderViewModel && (ignoreSelection ? !firstNode.IsFavorite : selectedItems != null && selectedItems.Any(i => !i.IsFavorite));
            CanUnfavorite = firstNode is FolderViewModel && (ignoreSelection ? firstNode.IsFavorite : selectedItems != null && selectedItems.Any(i => i.IsFavorite));
            // Secret creation here targets non-local repositories: it needs single-node mode, a
            // non-null ContentManager (a folder or an unlocked repository), and a repo that is not
            // local.
            CanCreateSecret = ignoreSelection && ContentManager != null && !repo.IsLocalRepository;
            // Computed after CanAdd because it depends on it; it also needs data held by
            // copyPasteManager.
            CanPaste = copyPasteManager.HasData && CanAdd;

            // Runs last so the command refresh sees the final values of every flag.
            UpdateCommands();
        }
        #endregion
    }
}
