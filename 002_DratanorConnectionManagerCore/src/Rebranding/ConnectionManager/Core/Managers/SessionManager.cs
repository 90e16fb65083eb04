/*
 * Ends a tracked session when its host reports that it has ended, and for an expired check-out may
 * keep it alive instead. The event handler finds every session hosted by the sender and passes
 * each to EndSessionForSecretId, which works under a semaphore and first removes the entry from
 * _sessions. Only when activateManager is true does it show the session, try to regain access or
 * close it, notify the user, publish a closed message and close the view. Otherwise removing the
 * entry is all it does.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.Messages;
using Dratanor.ConnectionManager.Core.Utils;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using Dratanor.ConnectionManager.Core.ViewModels.Sessions;
using Dratanor.ConnectionManager.SecretServer;
using Dratanor.ConnectionManager.SecretServer.Constants;
using Dratanor.ConnectionManager.SecretServer.Exceptions;
using Dratanor.ConnectionManager.SecretServer.Messages;
using Dratanor.ConnectionManager.SecretServer.Models;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;

namespace Dratanor.ConnectionManager.Core.Managers;

public partial class SessionManager : ISessionManager
{
	public async Task EndSessionForSecretId(string secretId, bool activateManager, EndSecretServerSessionMessage reason, ISecretSession secretSession)
	{
		// Serializes end requests, so one request's remove and later re-insert of the same id
		// cannot interleave with another's.
		await _semaphoreSlim.WaitAsync();
		try
		{
			// A second request for an id already removed finds nothing and returns without effect.
			if (_sessions.TryRemove(secretId, out var sessionViewModel))
			{
				Secret secret = sessionViewModel.Secret;
				if (activateManager)
				{
					await _navigationService.Navigate(new ActiveSessionViewModel
					{
						SessionId = secretId
					});
					if (reason.Reason == EndSecretServerSessionMessage.EndSecretServerSessionReason.CheckOutExpired)
					{
						// If access can be regained without user input, the session goes on
						// running and is never paused.
						SecretData secretData = await _secretServerSecretManager.AccessSecret(secret as SecretServerSecret);
						if (secretData.AccessSecretError == AccessSecretError.None)
						{
							// Puts back the entry that TryRemove took out, so the session stays
							// tracked.
							_sessions[secretId] = sessionViewModel;
							return;
						}
						await sessionViewModel.PauseSession();
						BoolDialogResponse boolDialogResponse = await _navigationService.Navigate<CheckOutDialogViewModel, string, BoolDialogResponse>("");
						if (boolDialogResponse?.Response == true)
						{
							try
							{
								using (AppWaitState appWaitState = await AppWaitState.CreateWaitState(_appUIConfiguration))
								{
									var accessSecretError = secretData.AccessSecretError;
									// The loop test reads the error captured before the loop, so
									// UnlockSecret repeats only while that first error was
									// RPCFailed and the secret still waits for check-out. In every
									// other case it runs once.
									do
									{
										secretData = await _secretServerSecretManager.UnlockSecret(secret as SecretServerSecret, secretData.AccessSecretError);
									}
									while (secretData.IsWaitingForCheckOut() && accessSecretError == AccessSecretError.RPCFailed);
									if (secretData.AccessSecretError == AccessSecretError.None)
									{
										_sessions[secretId] = sessionViewModel;
										await sessionViewModel.ResumeSession();
										return;
									}
								}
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
						}
						// Reached when the dialog is declined or returns null, the unlock fails,
						// or one of the caught cancellations ends the wait.
						await sessionViewModel.CloseSession();
						await _secretServerSecretManager.CloseSession(secretSession);
						_messenger.Publish(new SessionManagerSessionClosedMessage(this, secretId, sessionViewModel.Group?.Id, ((SecretRepositoryEntity)secret).Id));
						await _navigationService.Close(sessionViewModel as MvxViewModel);
						secretData = null;
					}
					else
					{
						await sessionViewModel.CloseSession();
						Task<NotificationResponse> task = null;
						// No error dialog for an external application secret that preserves its
						// client process or whose error message contains "Exit code:".
						if (!(secret is ExternalApplicationSecret externalApplicationSecret) || (!externalApplicationSecret.PreserveClientProcess && !reason.ErrorMessage.Contains("Exit code:")))
						{
							string text = reason.ErrorTitle;
							string text2 = reason.ErrorMessage;
							string message = null;
							// With no title, a generic title is used, and the error text is passed
							// as the constructor message while the Message property is set to
							// null.
							if (string.IsNullOrEmpty(text))
							{
								text = "Session Error";
								message = text2;
								text2 = null;
							}
							task = _navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(new NotificationRequest(text, message, null, null, "OK", null, null, NotifyDialogIcon.Error, null, null)
							{
								Tag = secretId,
								Link = reason.ErrorLink,
								LinkText = reason.ErrorLinkText,
								Message = text2
							});
						}
						await _secretServerSecretManager.CloseSession(secretSession);
						_messenger.Publish(new SessionManagerSessionClosedMessage(this, secretId, sessionViewModel.Group?.Id, ((SecretRepositoryEntity)secret).Id));
						// The dialog was started before the session was closed and the message
						// published, and the view closes only after it is dismissed.
						NotificationResponse notificationResponse = ((task == null) ? null : ((await task)));
						await _navigationService.Close(sessionViewModel as MvxViewModel);
						task = null;
					}
				}
				sessionViewModel = null;
				secret = null;
			}
		}
		finally
		{
			_semaphoreSlim.Release();
		}
	}

	public async void SecretServerSessionHost_SessionEndedEvent(object sender, EndSecretServerSessionMessage reason)
	{
		// Iterates over a copy because EndSessionForSecretId removes entries from _sessions.
		foreach (ISessionViewModel item in new List<ISessionViewModel>(_sessions.Values))
		{
			if (item.SecretSessionHost == sender)
			{
				// An RPCFailed reason passes activateManager as false, so the session is only
				// dropped from tracking.
				await EndSessionForSecretId(item.Secret.Id, reason.Reason != EndSecretServerSessionMessage.EndSecretServerSessionReason.RPCFailed, reason, sender as ISecretSession);
			}
		}
	}
}
