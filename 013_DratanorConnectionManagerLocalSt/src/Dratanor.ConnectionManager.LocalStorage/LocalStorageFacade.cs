/*
 * Opens, creates, switches and closes a local data file and its companion user settings file, both
 * located in one app data folder. Load checks the file's magic numbers to pick a DataFormatType.
 * It loads unencrypted content at once, while encrypted content waits for LoadEncrypted with a
 * password. File paths and the format live in private fields set by SetFilePaths or the Create
 * methods, and they are copied into the content store and settings storage before each load or
 * save. LoadUserSettings guards itself with an integer flag taken through Interlocked, so
 * concurrent callers wait and can reuse a load that has already finished. Messenger messages
 * announce unloading, repository creation and repository deletion.
 */
using Microsoft.Extensions.Logging;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Messages;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.LocalStorage;
using MvvmCross.Plugin.Messenger;
using System;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;

namespace LocalStorageServices
{
    /// <summary>
    /// Each public operation updates the shared fields first and then calls the collaborators, so
    /// those fields must match what the collaborators will read.
    /// </summary>
    internal sealed class LocalStorageFacade : ILocalStorageFacade
    {
        private readonly IAppSettings _appSettings;
        private readonly ISettingsLocalStorage _settingsLocalStorage;
        /// <summary>
        /// Receives the format, file name and password before every load or save;
        /// _contentStoreService is used only for the unencrypted magic number check.
        /// </summary>
        private readonly ContentStore _contentStore;
        private readonly IUserSettingsService _userSettingsService;
        private readonly ILocalStorage _localStorage;
        private readonly IEncryptedContentFile _encryptedContentFile;
        private readonly IContentStore _contentStoreService;
        private readonly IMvxMessenger _messenger;

        /// <summary>
        /// Null means no file has been probed or created yet, or the file was closed by
        /// CloseDataFile.
        /// </summary>
        private DataFormatType? _dataFormatType;
        /// <summary>
        /// 0 means free and 1 means held; LoadUserSettings takes it with CompareExchange and
        /// releases it in its finally block, and the AreSettingsLoaded setter also writes it
        /// directly.
        /// </summary>
        private int _settingsLock;
        /// <summary>
        /// Set once an upgrade load has moved the settings out of local storage, so later upgrade
        /// requests can take the early return.
        /// </summary>
        private bool _areSettingsUpgraded;
        private string _localStorageFilePath;
        private string _settingsFilePath;

        private readonly ILogger<LocalStorageFacade> _logger;

        /// <summary>
        /// Throws until Load, a Create method or a Switch method assigns a format, and throws again
        /// after CloseDataFile; LoadEncrypted reads it, so Load has to run first.
        /// </summary>
        public DataFormatType DataFormatType
        {
            get
            {
                if (!_dataFormatType.HasValue)
                {
                    throw new InvalidOperationException("local storage data format type is undefined");
                }

                return _dataFormatType.Value;
            }
            private set => _dataFormatType = value;
        }

        public bool IsLocalStorageLoaded
        {
            get { return _localStorage.IsLoaded; }
        }

        /// <summary>
        /// The getter reports the settings service state, but the setter writes the lock flag, so
        /// setting true makes LoadUserSettings callers wait until false is set or a running load
        /// releases the flag.
        /// </summary>
        public bool AreSettingsLoaded
        {
            get { return _userSettingsService.IsLoaded; }
            set { _settingsLock = value ? 1 : 0; }
        }

        public LocalStorageFacade
        (
            IAppSettings appSettings,
            ISettingsLocalStorage settingsLocalStorage,
            ContentStore contentStore,
            IUserSettingsService userSettingsService,
            ILocalStorage localStorage,
            IEncryptedContentFile encryptedContentFile,
            IContentStore contentStoreService,
            ILogger<LocalStorageFacade> logger,
            IMvxMessenger messenger
        )
        {
            this._appSettings = appSettings;
            this._settingsLocalStorage = settingsLocalStorage;
            this._contentStore = contentStore;
            this._userSettingsService = userSettingsService;
            this._localStorage = localStorage;
            this._encryptedContentFile = encryptedContentFile;
            this._contentStoreService = contentStoreService;
            this._messenger = messenger;
            this._logger = logger;
        }

        /// <summary>
        /// Returns true when the settings were already loaded or load now. It returns false only
        /// when the load fails and either the fallback also fails or an appFolder was passed.
        /// Passing appFolder forces a reload from the new paths.
        /// </summary>
        public async Task<bool> LoadUserSettings(string appFolder = null, bool upgrade = false)
        {
            _logger.LogDebug("load user settings {appFolder} [{upgrade}]", appFolder, upgrade);

            // Lock-free fast path, for example appFolder null, service loaded and upgrade false
            // gives true right away; with upgrade true the fast path also needs an earlier
            // upgrade.
            var result = appFolder == null && _userSettingsService.IsLoaded && (!upgrade || _areSettingsUpgraded);

            if (result)
            {
                _logger.LogDebug("user settings already loaded");

                return result;
            }

            // Polls every 100 ms while another caller holds the flag; result becomes true only
            // when this caller had to wait, which triggers the recheck below because the other
            // caller may have loaded the settings already.
            while (Interlocked.CompareExchange(ref _settingsLock, 1, 0) == 1)
            {
                await Task.Delay(100);

                result = true;
            }

            try
            {
                if (result)
                {
                    result = appFolder == null && _userSettingsService.IsLoaded && (!upgrade || _areSettingsUpgraded);
                }

                if (result)
                {
                    _logger.LogDebug("user settings already loaded");

                    return result;
                }

                if (appFolder != null)
                {
                    SetFilePaths(appFolder);
                }

                _logger.LogDebug($"load user settings from {_settingsFilePath}");

                // AreSettingsStoredInLocalStorage equal to upgrade tells the settings storage
                // where to read from for this load.
                _settingsLocalStorage.FileName = _settingsFilePath;
                _settingsLocalStorage.AreSettingsStoredInLocalStorage = upgrade;

                try
                {
                    _logger.LogDebug("user settings on Local Storage");

                    await _userSettingsService.LoadAsync().ConfigureAwait(false);

                    if (upgrade)
                    {
                        _logger.LogDebug("remove user settings from Local Storage");

                        // With upgrade, the settings read from local storage are saved again with
                        // the flag false, which moves them out of local storage.
                        _settingsLocalStorage.AreSettingsStoredInLocalStorage = false;
                        await _userSettingsService.SaveAsync().ConfigureAwait(false);
                        _areSettingsUpgraded = upgrade;
                    }

                    result = true;

                    _logger.LogDebug("user settings loaded");
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "unable to load user settings from Local Storage");

                    // The fallback runs only when no folder was given; with an explicit folder the
                    // failure is logged and result stays false.
                    if (appFolder == null)
                    {
                        _logger.LogDebug("load user settings from file");

                        try
                        {
                            _settingsLocalStorage.AreSettingsStoredInLocalStorage = false;
                            await _userSettingsService.ResetAsync().ConfigureAwait(false);

                            result = true;

                            _logger.LogDebug("user settings loaded");
                        }
                        catch (Exception fileException)
                        {
                            _logger.LogError(fileException, "unable to load user settings from file");
                        }
                    }
                }

            }
            finally
            {
                // Cleared in finally so an exception, including one from SetFilePaths, cannot
                // leave the flag at 1 and block every later caller.
                _settingsLock = 0;
            }

            _logger.LogDebug($"load user settings SUCCESS [{result}]");

            return result;
        }

        /// <summary>
        /// Clears the format and paths before unloading, so DataFormatType throws from here on. It
        /// then publishes the unload message, and finally unloads the storage and clears the
        /// settings on the thread pool, in that order.
        /// </summary>
        public async Task CloseDataFile()
        {
            _dataFormatType = null;

            _localStorageFilePath = null;

            _settingsFilePath = null;

            _messenger.Publish(new LocalStorageUnloadedMessage(this));

            await Task.Run(UnloadLocalStorage).ConfigureAwait(false);

            await Task.Run(ClearUserSettings).ConfigureAwait(false);
        }

        /// <summary>
        /// The checks run in order: a missing file gives None, the encrypted magic number gives
        /// EncryptedJson without loading, the unencrypted magic number loads the content now, and
        /// any other file gives Unknown.
        /// </summary>
        public async Task<DataFormatType> Load(string appDataFolder)
        {
            _logger.LogDebug($"local storage at {appDataFolder}");

            SetFilePaths(appDataFolder);

            if (!File.Exists(_localStorageFilePath))
            {
                _logger.LogDebug($"{_localStorageFilePath} not found");

                DataFormatType = DataFormatType.None;
            }
            else if (IsEncryptedFile())
            {
                _logger.LogDebug("the local storage is encrypted");

                DataFormatType = DataFormatType.EncryptedJson;
            }
            else if (IsUnencryptedFile())
            {
                _logger.LogDebug("the local storage is unencrypted");

                DataFormatType = DataFormatType.UnencryptedJson;

                // The content store must know the format and path before LoadLocalStorage reads
                // the file.
                _contentStore.DataFormatType = DataFormatType;

                _contentStore.FileName = _localStorageFilePath;

                try
                {
                    await Task.Run(LoadLocalStorage).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "local storage load failed");

                    // A failed unencrypted load is reported as None, which also skips the settings
                    // load below.
                    DataFormatType = DataFormatType.None;
                }
            }
            else
            {
                _logger.LogDebug("the data format is unknown");

                DataFormatType = DataFormatType.Unknown;
            }

            // Only EncryptedJson and UnencryptedJson reach this point; for EncryptedJson the
            // settings load before the content is decrypted.
            if (DataFormatType != DataFormatType.None && DataFormatType != DataFormatType.Unknown)
            {
                _logger.LogDebug("load user settings from local storage");

                await LoadUserSettings().ConfigureAwait(false);
            }

            _logger.LogDebug("local storage opened [${DataFormatType}]", DataFormatType);

            return DataFormatType;
        }

        /// <summary>
        /// Unlike Load, an exception from LoadLocalStorage propagates to the caller here. The
        /// DataFormatType read in the first log call throws if no format has been set.
        /// </summary>
        public async Task LoadEncrypted(string appDataFolder, SecureString password)
        {
            _logger.LogDebug("load encrypted local storage from {appDataFolder} [{DataFormatType}]", appDataFolder, DataFormatType);

            SetFilePaths(appDataFolder);

            _contentStore.DataFormatType = DataFormatType;
            _contentStore.FileName = _localStorageFilePath;
            _contentStore.Password = password;

            _logger.LogDebug("load local storage at {localStorageFilePath}", _localStorageFilePath);

            await Task.Run(LoadLocalStorage).ConfigureAwait(false);

            _logger.LogDebug("no password provided but local storage is encrypted");

            // For an Unknown format, the settings are first moved out of local storage by an
            // upgrade load. The format is then forced to EncryptedJson on both this facade and the
            // content store, and the settings are copied into local storage and saved under that
            // format.
            if (DataFormatType == DataFormatType.Unknown)
            {
                _logger.LogWarning("local storage is forked");

                await LoadUserSettings(upgrade: true);

                _contentStore.DataFormatType = DataFormatType = DataFormatType.EncryptedJson;

                _localStorage.UpdateUserSettings(_userSettingsService.GetSettings());

                _localStorage.Save();

                _logger.LogWarning("local storage is forked");
            }

            _logger.LogDebug("local storage loaded");
        }

        /// <summary>
        /// Needs loaded storage and reuses the current path. It adds an autoload local repository,
        /// keeping the instance AddRepository returns so the published Id is the stored one, then
        /// saves. It returns an already completed task.
        /// </summary>
        public Task SwitchToEncrypted(SecureString password, string localRepositoryName)
        {
            _logger.LogDebug($"create encrypted local storage {IsLocalStorageLoaded} [{_localStorageFilePath}]");

            if (!IsLocalStorageLoaded)
            {
                _logger.LogError("local storage not loaded");

                throw new InvalidOperationException();
            }

            DataFormatType = DataFormatType.EncryptedJson;

            _contentStore.DataFormatType = DataFormatType;
            _contentStore.FileName = _localStorageFilePath;
            _contentStore.Password = password;

            var repository = new LocalRepository
            {
                Name = localRepositoryName,
                IsAutoload = true
            };

            _logger.LogDebug("add local repository in local storage");

            repository = (LocalRepository)_localStorage.AddRepository(repository);

            _localStorage.Save();

            _messenger.Publish(new RepositoryCreatedMessage(this, repository.Id));

            _logger.LogDebug("local storage created");

            return Task.FromResult(0);
        }

        public Task SwitchToUnencrypted()
        {
            if (!IsLocalStorageLoaded)
            {
                throw new InvalidOperationException();
            }

            DataFormatType = DataFormatType.UnencryptedJson;

            _contentStore.DataFormatType = DataFormatType;
            _contentStore.FileName = _localStorageFilePath;

            // Only the first repository of Local type is removed; the delete message is published
            // after Save succeeds.
            var repository = _localStorage.GetRepositories().FirstOrDefault(secretRepository => secretRepository.Type == SecretRepositoryType.Local);

            if (repository != null)
            {
                _localStorage.DeleteRepository(repository);
            }

            // All secret server credentials are cleared whether or not a local repository existed.
            _localStorage.ClearAllSecretServerCredentials();

            _localStorage.Save();

            if (repository != null)
            {
                _messenger.Publish(new RepositoryDeletedMessage(this, repository.Id));
            }

            return Task.FromResult(0);
        }

        /// <summary>
        /// Repoints both stores without loading anything; the format and password stay as they
        /// were.
        /// </summary>
        public void ChangeDataFolder(string appDataFolder)
        {
            SetFilePaths(appDataFolder);

            _contentStore.FileName = _localStorageFilePath;
            _settingsLocalStorage.FileName = _settingsFilePath;
        }

        public async Task CreateEncrypted(string appDataFolder, SecureString password, string localRepositoryName)
        {
            // Only the storage path is set here; CreateSettingsFile sets the settings path.
            var path = _localStorageFilePath = Path.Combine(appDataFolder, _appSettings.LocalStorageFileName);

            _logger.LogDebug("create encrypted local storage {appDataFolder} at {path} with local repository named {localRepositoryName}", appDataFolder, path, localRepositoryName);

            DataFormatType = DataFormatType.EncryptedJson;

            _contentStore.DataFormatType = DataFormatType;
            _contentStore.FileName = path;
            _contentStore.Password = password;

            _logger.LogDebug("create local repository in local storage");

            // Runs the blocking Create on the thread pool after the store has its format, path and
            // password.
            await Task.Run(() => _localStorage.Create(localRepositoryName)).ConfigureAwait(false);

            _logger.LogDebug("create settings file");

            _logger.LogDebug("create settings file");

            await CreateSettingsFile(appDataFolder).ConfigureAwait(false);

            _logger.LogDebug("create settings file SUCCESS");
        }

        public async Task CreateUnencrypted(string appDataFolder)
        {
            // Same order as CreateEncrypted, but with no password and no repository name.
            DataFormatType = DataFormatType.UnencryptedJson;

            _contentStore.DataFormatType = DataFormatType;
            _contentStore.FileName = _localStorageFilePath = Path.Combine(appDataFolder, _appSettings.LocalStorageFileName);

            await Task.Run(() => _localStorage.Create()).ConfigureAwait(false);

            await CreateSettingsFile(appDataFolder).ConfigureAwait(false);
        }

        public async Task CreateSettingsFile(string appDataFolder)
        {
            _settingsFilePath = Path.Combine(appDataFolder, _appSettings.AppSettingsFileName);

            _logger.LogDebug("load user settings file at [{settingsFilePath}]", _settingsFilePath);

            // Called without appFolder, so if settings are already loaded the early return keeps
            // the service on its current data; the bool result is discarded.
            await LoadUserSettings();
        }

        /// <summary>
        /// Both paths are always set together from one folder, combined with the file names from
        /// app settings.
        /// </summary>
        private void SetFilePaths(string appDataFolder)
        {
            _localStorageFilePath = Path.Combine(appDataFolder, _appSettings.LocalStorageFileName);
            _settingsFilePath = Path.Combine(appDataFolder, _appSettings.AppSettingsFileName);
        }

        /// <summary>
        /// Load runs the encrypted test first, so a file matching both magic numbers is treated as
        /// encrypted.
        /// </summary>
        private bool IsUnencryptedFile()
        {
            return _contentStoreService.HasFileMagicNumber(_localStorageFilePath);
        }

        private bool IsEncryptedFile()
        {
            return _encryptedContentFile.CheckFileMagicNumber(_localStorageFilePath);
        }

        /// <summary>
        /// This wrapper and the two below give Task.Run a delegate, so their blocking calls run on
        /// the thread pool.
        /// </summary>
        private void UnloadLocalStorage()
        {
            _localStorage.Unload();
        }

        private void ClearUserSettings()
        {
            _userSettingsService.ClearSettings();
        }

        private void LoadLocalStorage()
        {
            _localStorage.Load();
        }
    }
}
