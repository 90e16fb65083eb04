#nullable enable

using AutoMapper;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Configs;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.Messages;
using Dratanor.ConnectionManager.Core.Utils;
using Dratanor.ConnectionManager.SecretServer.Exceptions;
using Microsoft.Extensions.Logging;
using MvvmCross.Navigation;

namespace Dratanor.ConnectionManager.Core.Managers;

#if CORE_SECOND_DECLARATION // second declaration: the interface callers use is connectionmanager/ConnectionManager.Core/Managers/IConfigurationManager.cs (no caller uses these members; CreateNavigation/GetMapper have no implementation)
public interface IConfigurationManager
{
	/// <summary>
	/// Creates, configures and returns a new instance of <see cref="Views.NavigationServices.IMvxNavigationService"/>.
	/// </summary>
	public Views.NavigationServices.IMvxNavigationService CreateNavigation();

	/// <summary>
	/// Configures and returns the AutoMapper mapping engine.
	/// </summary>
	public IMapper GetMapper();

	/// <summary>
	/// Saves a new custom master password and creates an instance of <see cref="ISecretRepository"/>.
	/// </summary>
	public Task CreateNewCustomRepository(AppConfiguration app);

	/// <summary>
	/// Loads an existing custom password repository from disk.
	/// </summary>
	public Task LoadCustomSecretRepository(AppConfiguration app);

	/// <summary>
	/// Closes the existing custom password repository.
	/// </summary>
	public Task UnloadCustomSecretRepository();

	public Task<bool> RequestConfirmationThatUserIsLoggedIn(bool confirmWithUserOnFailure, bool confirmWithUserOnSuccess);

	/// <summary>
	/// Displays a notification to the user with a mesage, buttons, and whether to kick off fetching the secret
	/// </summary>
	/// <param name="displayMessage" >message to be displayed in the notification</param>
	/// <param name="showYesButton" >show the yes button</param>
	/// <param name="showNoButton" >show the no button</param>
	/// <param name="isYesButtonDefault" >if the yes button is the default button</param>
	/// <param name="isNoButtonDefault" >if the no button is the default button</param>
	/// <param name="triggerSecretsInitialization" >trigger initialization of secrets after user logs in</param>
	public Task RequestUserLogInNotification(
		string displayMessage,
		bool showYesButton = true,
		bool showNoButton = false,
		bool isYesButtonDefault = false,
		bool isNoButtonDefault = true,
		bool triggerSecretsInitialization = false);

	/// <summary>
	/// Updates an existing SecretServer connection then sends an update to user interface of model updates.
	/// </summary>
	public Task UpdateSecretServerConnection(string repositoryId);

	/// <summary>
	/// Updates an existing remote connection with changes (do not confuse remote with non-local connections
	/// as remote connections refer to Secret Server Cloud, Trial, Session Recording, etc), then sends an
	/// update to user interface of model updates
	/// </summary>
	public Task UpdateRemoteConnection();

	public Task LogOut();

	/// <summary>
	/// Saves user settings to disk.
	/// </summary>
	public Task SaveUserSettings();
}
#endif

internal partial class ConfigurationManager : IConfigurationManager
{
	public async Task UpdateSecretServerConnection(string repositoryId)
	{
		try
		{
			var repository = (SecretServerRepository)_repositoryProvider.GetRepository(repositoryId);
			if (!string.IsNullOrWhiteSpace(repository.PlatformUrl))
			{
				repository.Url = repository.PlatformUrl;
				repository.PlatformUrl = string.Empty;
			}

			var connection = _connectionManager.TryGetConnection(repository);
			var response = await _navigationService.Navigate<EditSecretServerDialogViewModel, SecretServerDialogRequest, SecretServerConnectDialogResponse>(
				new SecretServerDialogRequest { Repository = repository, Connection = connection });

			if (response?.Result ?? false)
			{
				response.Repository.IsLocked = false;
				repository = await _connectAssistance.UpdateSecretServerConnectionAndApplySettings(response.Repository);

				using (await AppWaitState.CreateWaitState(_appWaitStateManager))
				{
					await _connectionManager.PublishConnection(repository, response.Connection);
					var message = new RepositoryConnectionSettingsChangedMessage(this, repository.Id);
					_messageNotifications.Publish(message, false);
				}
			}
		}
		catch (ConnectionDeletedionConfirmedByUserException)
		{
		}
		catch (ConnectionCanceledByUserException)
		{
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "");
			await _errorProcessingManager.ShowErrorMessageToUser(ex.Message);
		}
	}

#if CORE_OTHER_VERSION // nothing calls it; ReloadRemoteConnection exists nowhere
	public async Task UpdateRemoteConnection()
	{
		using (await AppWaitState.CreateWaitState(_appWaitStateManager).ConfigureAwait(false))
		{
			await ReloadRemoteConnection(false, false);
		}
	}
#endif

	public async Task LoadUserSettings()
	{
		if (!await _localStorageFacade.LoadUserSettings(_appSettings.AppDataFolder, false).ConfigureAwait(false))
		{
			_logger.LogWarning("");
		}
	}

	private async Task<bool> LoginToLocalStorage(bool isStartup)
	{
		var loggedIn = false;
		var request = new LoginLocalStorageDialogRequest { FileName = _appSettings.AppDataFolder };
		var response = await _navigationService.Navigate<LoginLocalStorageDialogViewModel, LoginLocalStorageDialogRequest, LoginLocalStorageDialogResponse>(request);

		if (response.Result)
		{
			_appSettings.ApplicationMode = ApplicationMode.Encrypted;
			if (_localStorageFacade.DataFormatType == DataFormatType.Legacy)
			{
				await MigrateLocalStorage(false);
			}
			loggedIn = true;
		}
		else if (response.NeedCreateLocalStorage)
		{
			await CreateLocalStorage(isStartup, false);
			loggedIn = true;
		}

		return loggedIn;
	}
}
