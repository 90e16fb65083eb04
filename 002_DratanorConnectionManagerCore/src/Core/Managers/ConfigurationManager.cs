using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Interfaces.Repository;
using Dratanor.ConnectionManager.Common.Interfaces.Repository.CommonConnection;
using Dratanor.ConnectionManager.Common.Interfaces.Security;
// using Dratanor.ConnectionManager.Common.Interfaces.Settings; (no part holds it; a namespace of this name would hide another one or a type the file names)
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Models.Configuration;
// using Dratanor.ConnectionManager.Common.Models.Secrets; (no part holds it; a namespace of this name would hide another one or a type the file names)
// using Dratanor.ConnectionManager.Common.Models.Settings; (no part holds it; a namespace of this name would hide another one or a type the file names)
using Dratanor.ConnectionManager.Core.Constants;
using Dratanor.ConnectionManager.Core.Dialogs;
using Dratanor.ConnectionManager.Core.ExternalLauncher;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Logging;
using Dratanor.ConnectionManager.Core.Messages;
using Dratanor.ConnectionManager.Core.Repository;
// using Dratanor.ConnectionManager.Core.SecureStrings; (no part holds it; a namespace of this name would hide another one the file names)
// using Dratanor.ConnectionManager.Core.ViewModels.Dialogs; (no part holds it; a namespace of this name would hide another one the file names)
using Dratanor.ConnectionManager.LocalStorage;
using Dratanor.ConnectionManager.SecretServer;
// using Dratanor.ConnectionManager.SecretServer.Responses.Secret; (no part holds it; a namespace of this name would hide another one or a type the file names)
using Dratanor.ConnectionManager.SecretServer.Messages;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Exception = System.Exception;

namespace Dratanor.ConnectionManager.Core.Managers
{
	/// <summary>
	/// Manages configuration for the application
	/// </summary>
	internal partial class ConfigurationManager : IConfigurationManager
	{
		/// <summary>
		/// Navigation service
		/// </summary>
		readonly IMvxNavigationService _navigationService;

		/// <summary>
		/// Message notification service
		/// </summary>
		readonly IMvxMessenger _messageNotifications;

		/// <summary>
		/// Secret repositories repositoryProvider.
		/// </summary>
		readonly ISecretRepositoriesProvider _repositoryProvider;

		/// <summary>
		/// Connection manager.
		/// </summary>
		readonly ISecretServerConnectionManager _connectionManager;

		/// <summary>
		/// Secret Server URL approval manager
		/// </summary>
		readonly ISecretServerUrlApprovalManager _urlApprovalManager;

		/// <summary>
		/// Error processing manager.
		/// </summary>
		readonly IErrorProcessingManager _errorProcessingManager;

		/// <summary>
		/// Application wait state manager.
		/// </summary>
		readonly IAppWaitStateManager _appWaitStateManager;
		
		/// <summary>
		/// Publick key fingerprint storage manager.
		/// </summary>
		readonly IPublicKeyFingerprintStorageManager _publicKeyFingerprintStorageManager;

		/// <summary>
		/// Bypass TLS validation provider.
		/// </summary>
		readonly ITlsValidationBypassProvider _tlsBypassProvider;

		/// <summary>
		/// Logger
		/// </summary>
		readonly ILogger<ConfigurationManager> _logger;


		//Subscription tokens for messages
		readonly MvxSubscriptionToken _repositoryNotAccessibleMessageToken;
		readonly MvxSubscriptionToken _accessTokenWillExpireToken;
		readonly MvxSubscriptionToken _deleteConnectionConfirmedToken;

		/// <summary>
		/// Configuration manager exit code (returned by application instead of 0 default)
		/// </summary>
		int _consoleExitCode;

		/// <summary>
		/// Configuration manager startup log items
		/// </summary>
		List<SecretServerRepository> _startupLog = new List<SecretServerRepository>();

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="navigationService">MVVM cross navigation service</param>
		/// <param name="messageNotifications">Notification service</param>
		/// <param name="loggerFactory">Logger factory</param>
		/// <param name="secretRepositoriesproviders">Secret repositories provider</param>
		/// <param name="validation">Validation dependency</param>
		/// <param name="userSettingProvider">User settings provider</param>
		/// <param name="connectionManager">Secret server connection manager</param>
		/// <param name="errorProcessingManager">Error processing manager</param>
		/// <param name="localization">Application localization</param>
		/// <param name="appWaitStateManager">Application wait state manager</param>
		/// <param name="urlApprovalManager">Secret Server URL approval manager</param>
		/// <param name="connectAssistance">Secret Server connect assistance</param>
		/// <param name="localStorageFacade">Local storage facade</param>
		/// <param name="appSettings">Application settings</param>
		/// <param name="oneTimeLaunch">One time secret launch options manager</param>
		/// <param name="publicKeyFingerprintStorageManager">Public key fingerprint storage manager</param>
		/// <param name="tlsBypassProvider">TLS validation bypass provider</param>
		/// <param name="exportImportLocalStorage">Export import local storage</param>
		public ConfigurationManager(IMvxNavigationService navigationService, IMvxMessenger messageNotifications, ILoggerFactory loggerFactory,
			ISecretRepositoriesProvider secretRepositoriesproviders, ISecretServerConnectionManager connectionManager,
			IErrorProcessingManager errorProcessingManager, IAppWaitStateManager appWaitStateManager, 
			IUserSettingsProvider userSettingProvider, IAppSettings appSettings, ILocalization localization, ISecretServerConnectAssistance connectAssistance,
			IOneTimeLaunchOptionsManager oneTimeLaunch, IValidation validation, ILocalStorageFacade localStorageFacade, IExportImportLocalStorage exportImportLocalStorage,
			ISecretServerUrlApprovalManager urlApprovalManager, IPublicKeyFingerprintStorageManager publicKeyFingerprintStorageManager, ITlsValidationBypassProvider tlsBypassProvider)
		{
			_navigationService = navigationService;
			_messageNotifications = messageNotifications;
			_repositoryProvider = secretRepositoriesproviders;
			_connectionManager = connectionManager;
			_errorProcessingManager = errorProcessingManager;
			_appWaitStateManager = appWaitStateManager;
			_publicKeyFingerprintStorageManager = publicKeyFingerprintStorageManager;
			_tlsBypassProvider = tlsBypassProvider;
			_logger = loggerFactory.CreateLogger<ConfigurationManager>();
				

			_repositoryNotAccessibleMessageToken = messageNotifications.Subscribe<RepositoryDisconnectedMessage>(OnRepositoryDisconnectedMessage);
			_accessTokenWillExpireToken = messageNotifications.Subscribe<SecretServerAccessTokenWillExpireMessage>(OnAccessTokenWillExpireMessage);
			_deleteConnectionConfirmedToken = messageNotifications.Subscribe<ConnectionDeletionConfirmedByUserMessage>(OnConnectionDeleteConfirmedCallback);

			_userSettingsProvider = userSettingProvider;
			_appSettings = appSettings;
			_localization = localization;
			_connectAssistance = connectAssistance;
			_oneTimeLaunch = oneTimeLaunch;
			_validation = validation;
			_localStorageFacade = localStorageFacade;
			_exportImportLocalStorage = exportImportLocalStorage;
			_urlApprovalManager = urlApprovalManager;
		}

		/// <summary>
		/// Start configuration manager
		/// </summary>
		public async Task Start()
		{
			await Init();
#if CORE_OTHER_VERSION // request parameters and repository loggers of another version of the product (SystemRequestParameters, ConnectionRepositoryLogger exist nowhere)
			
			// Create generic request parameters
			_systemRequestParameters = new SystemRequestParameters
			{
				OperatingSystem = Environment.OSVersion.VersionString,
				Platform = _appSettings.ClientRuntimePlatform,
				ApplicationName = _appSettings.AppName,
				Version = _appSettings.AppVersion,
			};

			// Define loggers
			_repositoryLogger = new List<ILog>();

			// Use service layer logger if in GUI or CLI mode
			if (_appSettings.ApplicationMode != ApplicationMode.PowerShell)
				_repositoryLogger.Add(new ConnectionRepositoryLogger(_logger));
#endif
		}

		/// <summary>
		/// Check if configuration is unlocked for connections.
		/// </summary>
		public bool IsConfigurationUnlocked => _localStorageFacade.IsLocalStorageLoaded;

#if CORE_OTHER_VERSION // written against another version of the product (CLI/PowerShell/browser modes, ClickOnce, TPM/cloud key storage, ESecretServerError, LogMessages): LoadUserSettings is built once from Dratanor.ConnectionManager.Core/Managers/ConfigurationManager.cs, the other members are joined to the parts that hold them in this product in Core/Managers/ConfigurationManager.Flow.cs
		/// <summary>
		/// Load prefs
		/// </summary>
		public async Task LoadUserSettings()
		{
			//Load user settings, apply updated user settings
			CurrentUserSettings = await _userSettingsProvider.GetSettingsAsync(true);

			//If we are starting up for the CLI or the launch for secret is to be stored in temp file, we need
			//temp files cleaned up.
			if (_appSettings.ApplicationMode == ApplicationMode.CLI || (
				_appSettings.ApplicationMode == ApplicationMode.PowerShell && CurrentUserSettings.BehaviorSettings.PowerShellRunSecretLaunchScriptInTempFile))
			{
				await _oneTimeLaunch.CleanupTempScriptFiles();
			}
		}

		/// <summary>
		/// Process our local prefserences (external connection settings and the TLS service point manager configuration)
		/// </summary>
		public async Task ProcessGlobalSettings()
		{
			_tlsBypassProvider.CurrentMode = CurrentUserSettings.BehaviorSettings.TlsBehavior;
			_tlsBypassProvider.ApplyTlsBehavior();
			
			//If the local file user preferences say we're a browser currently and the ClickOnceInstallRequired option is on
			//reinstall in order to have new browser settings (just in case they changed when installed)
			if (_appSettings.ApplicationMode == ApplicationMode.Browser && _appSettings.ClickOnceInstallRequired)
			{
				try
				{
					// Launch installer with specified parameter that will wait until our app closes, do upgrade and relaunch us with ie protocol handler
					await ApplicationHelper.InstallApplicationAndExit(_appSettings.ManifestXmlUrl, false,
						CurrentUserSettings.BehaviorSettings.RedirectRebexServicesOnUpgrade,
						CurrentUserSettings.BehaviorSettings.TlsBehavior.ToString());
				}
				catch (Exception e)
				{
					_messageNotifications.Publish(new ExceptionMessage(this, e.Message, e.ToString(), true));
				}
			}
		}

		/// <summary>
		/// Unlock a secret server repository that was previously in locked state.
		/// </summary>
		/// <param name="id">Repository id</param>
		/// <returns></returns>
		public async Task UnlockRepository(string id)
		{
			SecretServerRepository repo = _repositoryProvider.GetSecretRepositories().FirstOrDefault(s => s.Id.Equals(id)) as SecretServerRepository;

			if (repo.Status == Resources.ConfigurationStatusAccessTokenExpiredText)
			{
				//Log repo unlock initiation
				if (_repositoryLogger.Count > 0)
				{
					_repositoryLogger.ForEach(
						l => l.DebugLog($"Unlock repositories: attempt to unlock {repo.Name} ({repo.Uri}) initiated by user.")
						);
				}

				//Set up for access token login
				_urlApprovalManager.IsUrlApproved = true; // since this repo was unlocked before, the url is already approved
				_connectionManager.UsePasswordCredentials = false;
				SecretServerRepository result = await _connectionManager.ConnectRepository(repo);  //Only modifies the repo passed in
																								   //when an exception is thrown or unlock is successful

				if (result != null)
				{
					//call succeeded, notify view models
					_messageNotifications.Publish(new RepositoryConnnectedMessage(this, result));
				}
				else
				{
					//Did not succeed, notify view models
					_messageNotifications.Publish(new RepositoryDisconnectedMessage(this, repo));
				}
			}
			else
			{
				string err = string.Format(_localization[Resources.MessageRepositoryInWrongState],
					Resources.ConfigurationStatusConnectedText, repo.Status);

				//do nothing, not in correct state
				await _errorProcessingManager.ShowUserErrorMessageAsync(err);
			}
		}

		/// <summary>
		/// Process configuration initializaiton.
		/// </summary>
		public async Task ProcessConfiguration()
		{
			//Load all repositories defined on local machine

			if (_appSettings.ApplicationMode == ApplicationMode.PowerShell)
			{
				_logger.LogInformation(LogMessages.GetSecretsLogMessage);
			}
			else
				_logger.LogInformation(LogMessages.ApplicationLaunchMessage);

			_startupLog.Clear();

			if (_appSettings.ApplicationMode == ApplicationMode.CLI)
			{
				//Initialize maximum number of repositories if running CLI but not for PowerShell, since we only pass one repo at time.
				_repositoryProvider.GetSecretRepositories(true);
			}

			if ((_appSettings.ApplicationMode == ApplicationMode.CLI || _appSettings.ApplicationMode == ApplicationMode.PowerShell))
			{
				//Show wait state for non-repeating processes
				//Use 2 minutes which should be enough time to connect and get at least one secret (from master pass repo)
				string taskName = _appSettings.ApplicationMode == ApplicationMode.CLI ? _localization[LogMessages.CliStartup] : _localization[LogMessages.LaunchingSecret];
				WaitStateHideConditions conditions = _appSettings.ApplicationMode == ApplicationMode.PowerShell ? WaitStateHideConditions.SecretLaunching : WaitStateHideConditions.ProcessComplete;

				await _appWaitStateManager.QueueTaskAsyncWaitState(async url => await LoadRepositories(url), RepositoryLoadTimeout, taskName,  conditions);
			}
			else
			{
				//Start a task to asynchronously download launch secrets for GUI and Browser mode
				_ = RunRepositoryTask(isRetry => LoadRepositories(isRetry), false);
			}

			_logger.LogInformation(LogMessages.ApplicationLaunchCompleteMessage);
		}

		/// <summary>
		/// Unlock local configuration file
		/// </summary>
		/// <returns>Async task</returns>
		public async Task UnlockConfiguration()
		{
			if (await _repositoryProvider.IsLocalRepositoryEncryptedOnDisk())
			{
				ESecretServerError error = await _localStorageFacade.CheckUnlockSetupComplete();

				if (error != ESecretServerError.NoError)
				{
					//Log and notify that we're blocked based on error
					if (_repositoryLogger.Count > 0)
					{
						_repositoryLogger.ForEach(
							l => l.DebugLog($"Configuration manager: Blocking application from running due to lack of setup ({error.ToString()})"));

					}

					// Set application to locked state
					_logger.LogInformation(LogMessages.LaunchingApplicationLockedFile);
					_navigationService.Navigate<LocalStorageUnlockViewModel, ESecretServerError>(error);

					//Don't attempt unlock until changed event takes place from dialog
					return;

				}
				else
				{

					//Log and notify that we're unlocking the master repo
					_logger.LogInformation(LogMessages.ApplicationLaunchingFromLocked);

					//Unlock local configuration
					if (await UnlockLocalConfiguration() == false)  //Launches dialog if password needed
					{
						//cannot find password, send to master config view
						if (_repositoryLogger.Count > 0)
						{
							//Log
							_repositoryLogger.ForEach(l =>
								l.WarningLog("Configuration manager: Unable to unlock repository, going to master configuration."));
						}

						//go to setup to update password
						_navigationService.Navigate<MasterPasswordViewModel>();
					}
					else
					{
						if (_repositoryLogger.Count > 0)
						{
							//Log
							_repositoryLogger.ForEach(l =>
								l.DebugLog("Configuration manager: Unlocked local repository, launching Start."));
						}
						//If we get here, an attempt will be made to initalize more repositories
					}
				}
			}
		}

		/// <summary>
		/// Remove and reset local repository cache and contents.  Used from menu to "reset cache"
		/// </summary>
		void ResetLocalCache()
		{
			//First check that the file exists, nothing to do if not
			string masterConfigFile = Path.Combine(_appSettings.AppDataFolder, _appSettings.LocalStorageFileName);
			string masterConfigBackupFile = Path.Combine(_appSettings.AppDataFolder, _appSettings.LocalStorageFileName + "." + CacheResetFileExtension);

			if (File.Exists(masterConfigFile))
			{
				//Backup and remove the file
				try
				{
					File.Copy(masterConfigFile, masterConfigBackupFile, true);
					File.Delete(masterConfigFile);
				}
				catch (Exception e)
				{
					_logger.LogError(e, LogMessages.CacheResetFileRemoveFailedMessage);
				}

			}
		}

		/// <summary>
		/// Enable encrypted mode for app, which will create an encryption key and apply it to the
		/// configuration file.
		/// </summary>
		/// <returns></returns>
		public async Task EnableEncryptedMode()
		{
			string updatedMessage = _localization[Resources.MessageActivatingStorageMessage];

			switch (await _localStorageFacade.UserSetup(updatedMessage, isEncryptOperation: true))
			{
				case ESecretServerError.NoError:
					if (!await _localStorageFacade.CheckUnlockSetupForLocalCache(false, false, false))
					{
						//Most likely cause is non-admin attempt to use TPM
						_logger.LogError(LogMessages.ApplicationFailedToEnableEncryptionErrorMessage);
						_messageNotifications.Publish(new ExceptionMessage(this,
							_localization[Resources.MessageFailedCreateKeyMessage]));
						//Disable UI encrypt setting
						await UpdateEncryptionSetting(false);

						return;
					}

					UpdateEncryptionSetting(true);  //Turn on encryption and update
					_messageNotifications.Publish(new AppBarActionNotificationMessage(this, new AppBarAction()
					{
						Action = Resources.DisplayEncryptionNotAvailableActionName,
						Display = false
					}));
					break;
				//The wait state manager has already signalled something failed above.  We don't
				//want to take any action here because it may have no network and still succeed.
				case ESecretServerError.CloudKeyStorageConnectFailed:
					//At this point, we have already enabled encryption locally and we cannot talk to the cloud.  Let the user start the app up
					//if they disable internet so they can remediate.
					UpdateEncryptionSetting(true);  //Turn on encryption and update
					
					//So that message shows
					await Task.Delay(TimeSpan.FromSeconds(1.8));
					break;
			}
		}

		/// <summary>
		/// Disable encrypted mode for app, which will remove hardware/cloud/app key and revert to saving config
		/// in plain xml file.
		/// </summary>
		/// <returns>Async task</returns>
		public async Task DisableEncryptedMode()
		{
			string updatedMessage = _localization[Resources.MessageDeactivatingStorageMessage];
			if (await _localStorageFacade.EncryptionDisable(updatedMessage))
			{
				UpdateEncryptionSetting(false);
				
				_messageNotifications.Publish(new AppBarActionNotificationMessage(this, new AppBarAction()
				{
					Action = Resources.DisplayEncryptionNotAvailableActionName,
					Display = false
				}));
			}
			else
			{
				await ApplicationHelper.AppRestart();
			}
		}

		/// <summary>
		/// Select the application mode (browser, GUI or CLI)
		/// </summary>
		/// <returns></returns>
		public async Task SelectApplicationMode()
		{
			if (_appSettings.ApplicationMode == ApplicationMode.CLI || _appSettings.ApplicationMode == ApplicationMode.PowerShell)
			{
				//Do not change mode, CLI mode is set by args
				//Note this is never called, CloseInProcess does not show dialog in CLI
			}
			else
			{
				switch (await _navigationService.Navigate<SetAppModeDialogViewModel, AppSettingsModeResult>())
				{
					case AppSettingsModeResult.GuiMode:
						//User selected GUI mode

						//Remove protocol handlers
						HandlerTasks.RemoveIEMimeHandler();
						HandlerTasks.RemoveFileExtensionProtocolHandlersWithPrefix(SiteConstants.ClickOnceProtocolHandlerPrefix);

						//for "safety" switch to the browser mode after restart since GUI mode does not exist
						_appSettings.ClickOnceInstallRequired = true;
						break;
					case AppSettingsModeResult.BrowserMode:
						//User selected browser mode
						_appSettings.ApplicationMode = ApplicationMode.Browser;
						_appSettings.ClickOnceInstallRequired = true;
						break;
				}

				//Restart the app
				await ApplicationHelper.AppRestart();
			}
		}

		public async Task SelectUserDataLocation()
		{
			if (_appSettings.ApplicationMode == ApplicationMode.CLI ||
				_appSettings.ApplicationMode == ApplicationMode.PowerShell ||
				_appSettings.ApplicationMode == ApplicationMode.Browser)
			{
				//Do not change mode, browser/CLI mode is set by args
				//Note this is never called, CloseInProcess does not show dialog in these modes
			}
			else
			{
				//Prompt if there are connections defined
				if (_repositoryProvider.GetSecretRepositories().Count > 0)
				{
					if ((await _navigationService.Navigate<LocalStorageChangeDataLocationDialogViewModel, ESecretServerError>(
						ESecretServerError.NoError)) == ESecretServerError.NoError)
					{
						//User selected move and wants to retain connections
						await _localStorageFacade.MoveUserData(CurrentUserSettings);
					}
				}
			}
		}
#endif

		/// <summary>
		/// User settings provider
		/// </summary>
		readonly IUserSettingsProvider _userSettingsProvider;

		/// <summary>
		/// Application settings
		/// </summary>
		readonly IAppSettings _appSettings;

		/// <summary>
		/// Localization cache.
		/// </summary>
		readonly ILocalization _localization;

		/// <summary>
		/// Local storage facade
		/// </summary>
		readonly ILocalStorageFacade _localStorageFacade;

		/// <summary>
		/// Connect assistance
		/// </summary>
		readonly ISecretServerConnectAssistance _connectAssistance;

		/// <summary>
		/// OneTimeLaunch service
		/// </summary>
		readonly IOneTimeLaunchOptionsManager _oneTimeLaunch;

		/// <summary>
		/// Validation service
		/// </summary>
		readonly IValidation _validation;

		/// <summary>
		/// Export import local storage for preferences
		/// </summary>
		readonly IExportImportLocalStorage _exportImportLocalStorage;

		/// <summary>
		/// Backup file extension for
		/// </summary>
		static readonly string CacheResetFileExtension = Encoding.UTF8.GetString(new byte[] { 82, 101, 115, 101, 116, 69, 110, 99, 114, 121, 112, 116, 105, 111, 110 });

	}
}
