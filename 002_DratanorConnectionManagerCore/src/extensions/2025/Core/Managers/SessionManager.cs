/*
 * Opens secret sessions, records them as recent secrets, and asks the user for a launcher's prompt
 * field value through a dialog. Opening a session looks up the secret's repository, refuses when
 * it is locked, and hands the work to the secret session manager. Recording puts the view model in
 * the shared session map under its id and, for most secrets, saves a recent-secret entry. The
 * prompt dialog is shown while holding a shared semaphore, and both a user cancel and an
 * unsupported dialog end in OperationCanceledException.
 */
#region Imports
using System;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using MvvmCross.Navigation;
using Dratanor.ConnectionManager.Core.ViewModels.Sessions;
using Dratanor.ConnectionManager.SecretServer.Args;
using Dratanor.ConnectionManager.SecretServer;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Models;
// using CloudConnectorException = Dratanor.ConnectionManager.SecretServer.Exceptions.CloudConnectorException; (names a type no part holds; unused here)
// using SshSecretSessionViewModel = Dratanor.ConnectionManager.Core.ViewModels.Sessions.SshSecretSessionViewModel; (names a type no part holds; unused here)
#endregion

namespace Dratanor.ConnectionManager.Core.Managers
{
	public partial class SessionManager : ISessionManager
	{
		/// <summary>
		/// The optional checkout minutes pass through unchanged to the secret session manager along
		/// with the prompt value.
		/// </summary>
		private async Task<ISecretSession> OpenSessionInternal(SecretServerSecret secret, SecretLauncher launcher, string promptFieldValue, int? requiredCheckoutMinutes = null)
		{
			var repository = _repositoriesProvider.GetRepository(secret.SecretRepositoryId) as SecretServerRepository;
			if (repository.IsLocked)
			{
				throw new InvalidOperationException("This operation cannot be performed while the repository is locked.");
			}

			return await _secretSessionManager.OpenSession(repository, secret, launcher, promptFieldValue, requiredCheckoutMinutes).ConfigureAwait(continueOnCapturedContext: false);
		}

		private async Task CreateRecentSecretPersistModelAddRecentSecret(string sessionId, ISessionViewModel sessionViewmodel, Secret secret)
		{
			// The session is stored under its id even when the view model is null; the map entry
			// is overwritten if the id already exists.
			_sessions[sessionId] = sessionViewmodel;
			// Protocol handler launcher secrets and sessions without a view model are left out of
			// the recent list.
			if (sessionViewmodel != null && secret is not ProtocolHandlerLauncherSecret)
			{
				var recentSecretPersistModel = _mapper.Map<RecentSecret>(secret);
				recentSecretPersistModel.ConnectedOn = sessionViewmodel.CreatedOn;
				// The provider call runs on a pool thread through Task.Run; its returned entry is
				// not used.
				var recentSecret = await Task.Run(() => _recentSecretProvider.CreateRecentSecret(recentSecretPersistModel)).ConfigureAwait(continueOnCapturedContext: false);
			}
		}
		private async Task<LauncherPromptFieldValueResponse > GetPromptFieldValue(Secret secret, SecretLauncher launcher, bool supportsDefaultSite, int? defaultSite, string defaultComputerValue,string fieldName)
		{
			// Bulk opens are rejected before any dialog is built.
			if (secret.IsBulkOpen)
			{
				throw new InvalidOperationException("Do not call this API if BulkOpen");
			}

			try
			{
				var dialogRequest = new LauncherPromptFieldValueRequest() { ADSites = launcher.ADSites,
					SupportDefaultSite = supportsDefaultSite,
					DefaultSite = defaultSite
				};

				// Set the dialog's properties as appropriate
				if (!string.IsNullOrEmpty(defaultComputerValue))
				{
					dialogRequest.DefaultComputer = defaultComputerValue;
					dialogRequest.IsMultiValueField = false;
				}
				else
				{
					dialogRequest.IsMultiValueField = launcher.IsMultivaluePromptField;
					dialogRequest.Values = launcher.PromptFieldSupportedValues;
					dialogRequest.CategorizedValues = launcher.PromptFieldCategorizedValues;
				}

                // A non-empty field name argument overrides the launcher's prompt field name.
                if (!String.IsNullOrEmpty(fieldName))
                {
                    dialogRequest.FieldName = fieldName;
                }
                else
                {
                    dialogRequest.FieldName = launcher.PromptFieldName;

                }
                LauncherPromptFieldValueResponse response;

				try
				{
					// The release sits in finally so a failing navigation does not leave the
					// semaphore held for later prompts.
					await _bulkPromptUserInputSem.WaitAsync();
					response = await _navigationService.Navigate<LauncherPromptFieldValueDialogViewModel, LauncherPromptFieldValueRequest, LauncherPromptFieldValueResponse>(dialogRequest).ConfigureAwait(continueOnCapturedContext: false);
				}
				finally
				{
					_bulkPromptUserInputSem.Release();
				}



				if (!response.Result)
				{
					throw new OperationCanceledException();
				}
				return response;
			}
			catch (NotSupportedException)
			{
				var msg = new NotificationRequest(title: "GetPromptFieldValueNotSupported");
				msg.Message = "GetPromptFieldValueNotSupported";
				await _navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(msg);
				throw new OperationCanceledException();
			}
		}
	}
}
