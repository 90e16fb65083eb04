/*
 * Gathers the commands shared by the application menu and keeps their enabled state in step with
 * the current repository and folder selection and the application mode. Main-thread messenger
 * subscriptions record the selected repository and folder. The two secret-creation commands use
 * that record to create an RDP or SSH secret and then publish a selection message pointing at the
 * new secret's folder. Replaceable command slots fall back to one shared disabled command when
 * assigned null. Configuration commands call the configuration manager and then re-query the
 * enabled state of the mode-related commands.
 */
using AutoMapper;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Interfaces.Repository;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.ViewModels;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using Dratanor.ConnectionManager.Core.Messages;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;

namespace Dratanor.ConnectionManager.Core.Managers
{
    internal class AppMenuSharedCommandManager : MvxNotifyPropertyChanged, IAppMenuSharedCommandManager
    {
        private readonly IMapper _mapper;
        private readonly IMvxMessenger _messenger;
        /// <summary>
        /// Placeholder whose action does nothing and whose CanExecute always returns false. It is
        /// the default and the null fallback for every replaceable command slot.
        /// </summary>
        private readonly IMvxCommand _createCommand;

        private readonly ILocalRepositoryContentManager _localRepositoryContentManager;

        private readonly IAppSettings _appSettings;
        private readonly IConfigurationManager _configurationManager;
        private readonly ISecretRepositoriesProvider _secretRepositoriesProvider;

        /// <summary>
        /// Keeping the tokens in fields keeps both subscriptions alive as long as this manager
        /// exists; the MvvmCross messenger drops a subscription once its token is collected.
        /// </summary>
        private readonly MvxSubscriptionToken _selectedRepositoryFolderMessageToken;
        private readonly MvxSubscriptionToken _masterMenuItemSelectedToken;

        private IMvxCommand _createFolderCommand;
        private IMvxCommand _deleteSelectedCommand;
        private IMvxCommand _createRdpSecretInRepositoryTreeCommand;
        private IMvxCommand _createSshSecretInRepositoryTreeCommand;
        /// <summary>
        /// Folder taken from the last repository selection message and used as the parent folder of
        /// newly created secrets. It is cleared when the user leaves the explorer view.
        /// </summary>
        private string? _selectedFolderId = null;
        /// <summary>
        /// These four slots start as null, unlike the others, and stay null until a view model
        /// assigns them. Their getters use the null-forgiving operator, so they can return null
        /// before the first set.
        /// </summary>
        private IMvxCommand? _cutCommand;
        private IMvxCommand? _copyCommand;
        private IMvxCommand? _pasteCommand;
        private IMvxCommand? _createSecretCommand;
        private SecretRepository? _selectedRepository;

        public AppMenuSharedCommandManager(
            IAppSettings appSettings,
            IConfigurationManager configurationManager,
            ILocalRepositoryContentManager localRepositoryContentManager,
            ISecretRepositoriesProvider secretRepositoriesProvider,
            IMvxMessenger messenger,
            IMapper mapper)
        {
            _localRepositoryContentManager = localRepositoryContentManager;
            _appSettings = appSettings;
            _configurationManager = configurationManager;
            _secretRepositoriesProvider = secretRepositoriesProvider;
            _messenger = messenger;
            _mapper = mapper;

            // Generic events
            _createCommand = new MvxCommand(() => { }, () => false);

            // The four tree-related slots start as the disabled placeholder, so bound menu items
            // show as disabled until real commands are assigned.
            _createFolderCommand = _createCommand;
            _deleteSelectedCommand = _createCommand;
            _createRdpSecretInRepositoryTreeCommand = _createCommand;
            _createSshSecretInRepositoryTreeCommand = _createCommand;

            // Enabled only while the application mode is Locked.
            UnlockApplicationCommand = new MvxCommand(async () =>
                await _configurationManager.UnlockConfiguration(),
                () => _appSettings.ApplicationMode == ApplicationMode.Locked);

            CreateRdpSecretCommand = new MvxCommand(async () =>
            {
                // The new secret goes into the first repository the provider returns for the local
                // type, not into SelectedRepository. First throws if the provider returns none.
                SecretRepository repository = _secretRepositoriesProvider.GetRepositories(SecretRepositoryType.Local).First();
                try
                {
                    // If creation is cancelled, the OperationCanceledException is swallowed, so
                    // the command ends quietly with no selection change.
                    Secret secret = await _localRepositoryContentManager.CreateSecret(new RdpSecret()
                    {
                        SecretRepositoryId = repository.Id,
                        ParentFolderId = _selectedFolderId
                    });
                    // Moves the selection to the folder reported by the created secret, so the
                    // tree shows where it landed.
                    ForceSelectionChange(repository, secret.ParentFolderId);
                }
                catch (OperationCanceledException) { }
            },
            () => RdpSecretCreationAllowed);

            // Mirrors the RDP command with an SshSecret, and shares the same
            // RdpSecretCreationAllowed condition for CanExecute.
            CreateSshSecretCommand = new MvxCommand(async () =>
            {
                SecretRepository repository = _secretRepositoriesProvider.GetRepositories(SecretRepositoryType.Local).First();

                try
                {
                    Secret secret = await _localRepositoryContentManager.CreateSecret(new SshSecret()
                    {
                        SecretRepositoryId = repository.Id,
                        ParentFolderId = _selectedFolderId,
                    });
                    ForceSelectionChange(repository, secret.ParentFolderId);
                }
                catch (OperationCanceledException) { }
            },
            () => RdpSecretCreationAllowed);

            // Enabled only when the Encrypted config value is neither "true" nor "1" (compared
            // after lower-casing) and the mode is Insecure. For example, a value of "TRUE" lowers
            // to "true", which disables the command.
            EnableEncryptedModeCommand = new MvxCommand(async () =>
            {
                await _configurationManager.EnableEncryptedMode();
                // Re-query the mode commands after the await so the menu reflects the mode the
                // configuration manager just switched to.
                UpdateCommandStatus();
            },
            () => !(_appSettings.GetConfigValue(GeneralConfigKey.Encrypted, false).ToLowerInvariant() == "true" || _appSettings.GetConfigValue(GeneralConfigKey.Encrypted, false).ToLowerInvariant() == "1") && _appSettings.ApplicationMode == ApplicationMode.Insecure);

            DisableEncryptedModeCommand = new MvxCommand(async () =>
            {
                await _configurationManager.DisableEncryptedMode();
                UpdateCommandStatus();
            },
            () => _appSettings.ApplicationMode == ApplicationMode.Encrypted);

            // This command and the next have no CanExecute predicate, so they are always enabled.
            SelectApplicationModeCommand = new MvxCommand(async () =>
            {
                await _configurationManager.SelectApplicationMode();
                UpdateCommandStatus();
            });

            SelectUserDataLocationCommand = new MvxCommand(async () =>
            {
                await _configurationManager.SelectUserDataLocation();
                UpdateCommandStatus();
            });

            // Subscribe to repository and folder selection event messages
            _selectedRepositoryFolderMessageToken = _messenger.SubscribeOnMainThread<RepositoryFolderSelectedMessage>(OnRepositoryMessageReceived);

            // Subscribe to master menu item selection event messages
            _masterMenuItemSelectedToken = _messenger.SubscribeOnMainThread<MasterMenuItemSelectedMessage>(OnMasterMenuItemSelectionMessageReceived);
        }

        /// <summary>
        /// The setter does not raise CanExecuteChanged. The creation commands only re-query when
        /// one of the message handlers below runs.
        /// </summary>
        public SecretRepository? SelectedRepository { get => _selectedRepository; set => _selectedRepository = value; }

        public IMvxCommand CreateFolderCommand
        {
            get => _createFolderCommand;
            // Each settable command follows the same pattern: store the value, replace null with
            // the disabled placeholder, then raise PropertyChanged so bound menu items pick up the
            // new command.
            set
            {
                _createFolderCommand = value;
                if(_createFolderCommand == null)
                {
                    _createFolderCommand = _createCommand;
                }
                RaisePropertyChanged(nameof(CreateFolderCommand));
            }
        }

        public IMvxCommand DeleteSelectedItemCommand
        {
            get => _deleteSelectedCommand;
            set
            {
                _deleteSelectedCommand = value;
                if (_deleteSelectedCommand == null)
                {
                    _deleteSelectedCommand = _createCommand;
                }
                RaisePropertyChanged(nameof(DeleteSelectedItemCommand));
            }
        }

        public IMvxCommand CutCommand
        {
            get => _cutCommand!;
            set
            {
                _cutCommand = value;
                if (_cutCommand == null)
                {
                    _cutCommand = _createCommand;
                }
                RaisePropertyChanged(nameof(CutCommand));
            }
        }

        public IMvxCommand CopyCommand
        {
            get => _copyCommand!;
            set
            {
                _copyCommand = value;
                if (_copyCommand == null)
                {
                    _copyCommand = _createCommand;
                }
                RaisePropertyChanged(nameof(CopyCommand));
            }
        }

        public IMvxCommand PasteCommand
        {
            get => _pasteCommand!;
            set
            {
                _pasteCommand = value;
                if (_pasteCommand == null)
                {
                    _pasteCommand = _createCommand;
                }
                RaisePropertyChanged(nameof(PasteCommand));
            }
        }

        public IMvxCommand CreateRdpSecretCommand { get; }

        public IMvxCommand CreateSshSecretCommand { get; }

        public IMvxCommand CreateRdpSecretInRepositoryTreeCommand
        {
            get => _createRdpSecretInRepositoryTreeCommand;
            set
            {
                _createRdpSecretInRepositoryTreeCommand = value;
                if (_createRdpSecretInRepositoryTreeCommand == null)
                {
                    _createRdpSecretInRepositoryTreeCommand = _createCommand;
                }
                RaisePropertyChanged(nameof(CreateRdpSecretInRepositoryTreeCommand));
            }
        }

        public IMvxCommand CreateSshSecretInRepositoryTreeCommand
        {
            get => _createSshSecretInRepositoryTreeCommand;
            set
            {
                _createSshSecretInRepositoryTreeCommand = value;
                if (_createSshSecretInRepositoryTreeCommand == null)
                {
                    _createSshSecretInRepositoryTreeCommand = _createCommand;
                }
                RaisePropertyChanged(nameof(CreateSshSecretInRepositoryTreeCommand));
            }
        }

        public IMvxCommand UnlockApplicationCommand { get; }

        public IMvxCommand EnableEncryptedModeCommand { get; }

        public IMvxCommand DisableEncryptedModeCommand { get; }

        public IMvxCommand SelectApplicationModeCommand { get; }

        public IMvxCommand SelectUserDataLocationCommand { get; }

        public IMvxCommand CreateSecretCommand
        {
            get => _createSecretCommand!;
            set
            {
                _createSecretCommand = value;
                if (_createSecretCommand == null)
                {
                    _createSecretCommand = _createCommand;
                }
                RaisePropertyChanged(nameof(CreateSecretCommand));
            }
        }

        /// <summary>
        /// This is true only when a repository is selected, its type is Local, and the app is not
        /// locked. With no selection, the null-conditional gives null, and null == Local is false.
        /// </summary>
        private bool RdpSecretCreationAllowed =>
            SelectedRepository?.Type == SecretRepositoryType.Local &&
            !_appSettings.IsAppInLockedMode;

        /// <summary>
        /// Switching the sidebar to anything other than the explorer clears the remembered
        /// selection. The raised CanExecuteChanged then disables both creation commands.
        /// </summary>
        private void OnMasterMenuItemSelectionMessageReceived(MasterMenuItemSelectedMessage message)
        {
            if(message.SidebarNodeModel != typeof(ExplorerViewModel))
            {
                _selectedRepository = null;
                _selectedFolderId = null;
                CreateRdpSecretCommand.RaiseCanExecuteChanged();
                CreateSshSecretCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Messages without a repository id are ignored, so the previous selection stays in place.
        /// A null FolderId is stored as given. The repository is looked up again by id through the
        /// provider.
        /// </summary>
        private void OnRepositoryMessageReceived(RepositoryFolderSelectedMessage message)
        {
            if(message.RepositoryId != null)
            {
                _selectedFolderId = message.FolderId;
                _selectedRepository = _secretRepositoriesProvider.GetRepository(message.RepositoryId);
                CreateRdpSecretCommand.RaiseCanExecuteChanged();
                CreateSshSecretCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// The repository is mapped to a RepositoryViewModel only to read its id for the message,
        /// and this manager is sent as the sender. Because this class subscribes to the same
        /// message type, the published message also comes back through OnRepositoryMessageReceived
        /// and refreshes its own selected repository and folder.
        /// </summary>
        private void ForceSelectionChange(SecretRepository repository, string? folderId, bool isListItem = false)
        {
            RepositoryViewModel repositoryViewModel = _mapper.Map<SecretRepository, RepositoryViewModel>(repository);
            RepositoryFolderSelectedMessage message = new RepositoryFolderSelectedMessage(this, repositoryViewModel.Repository.Id, folderId, isListItem, false);
            _messenger.Publish(message, false);
        }

        /// <summary>
        /// Covers only the four configuration commands. UnlockApplicationCommand and the
        /// secret-creation commands are not re-queried here.
        /// </summary>
        private void UpdateCommandStatus()
        {
            EnableEncryptedModeCommand.RaiseCanExecuteChanged();
            DisableEncryptedModeCommand.RaiseCanExecuteChanged();
            SelectApplicationModeCommand.RaiseCanExecuteChanged();
            SelectUserDataLocationCommand.RaiseCanExecuteChanged();
        }
    }
}
