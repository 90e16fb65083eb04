/*
 * Requests access to the secret held in _secretAccess, watches its checkout and reports the state
 * through the messenger. RequestBulkSecretAccess files a request built from bulk unlock data and
 * returns the secret's state afterwards. SecretServerSecretCheckoutLoop polls that state every 20
 * seconds, checks the secret back in when its time runs out and publishes timer messages. Polling
 * stops on denial or pending approval, on cancellation or when timers are paused.
 * SessionClosedMessageHandler re-checks the same secret when its session closes and stops the
 * timer on denial or pending approval.
 */
using AutoMapper;
using Dratanor.ConnectionManager.Common.Extensions;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Utilities;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Messages;
using Dratanor.ConnectionManager.Core.Services;
using Dratanor.ConnectionManager.SecretServer;
using Dratanor.ConnectionManager.SecretServer.Constants;
using Dratanor.ConnectionManager.SecretServer.Exceptions;
using Dratanor.ConnectionManager.SecretServer.Extensions;
using Dratanor.ConnectionManager.SecretServer.Models;
using Microsoft.Extensions.Logging;
using MvvmCross.Plugin.Messenger;
using System;
using System.Threading.Tasks;
using SecretServerMessages = Dratanor.ConnectionManager.SecretServer.Messages;

namespace Dratanor.ConnectionManager.Core.Managers
{
	partial class SecretServerSecretManager : ISecretServerSecretManager
	{
		/// <summary>
		/// Missing start and expiration dates default to now and one hour from now, so a request
		/// with neither covers the next hour.
		/// </summary>
		async Task<SecretData> RequestBulkSecretAccess(SecretServerSecret secret, BulkUnlockData bulkUnlockData, ISecretServerDataProvider dataProvider)
		{
			var request = new AccessSecret
			{
				SecretId = secret.Id,
				StartDate = bulkUnlockData.AccessRequestStartDate ?? DateTime.UtcNow,
				ExpirationDate = bulkUnlockData.AccessRequestExpirationDate ?? DateTime.UtcNow.AddHours(1),
				TicketSystemId = bulkUnlockData.TicketSystemId,
				Comment = bulkUnlockData.Comment,
				TicketNumber = bulkUnlockData.TicketNumber,
			};

			// A failed request is only logged, and the caller still gets the secret state read
			// below.
			var accessResult = await dataProvider.RequestSecretAccess(request).ConfigureAwait(false);
			if (!accessResult.IsSuccess)
			{
				_logger.LogWarning(Resources.SecretServerSecretManagerAccessDenied, secret.Id, accessResult.ErrorMessage);

				// Don't throw here, it is possible to get into an access denied state if a checkout exists by another user, we should attempt to get
				// the secret state again in case someone else has approved us to have access.
			}

			return await dataProvider.GetSecretState(secret.Id).ConfigureAwait(false);
		}

		async void SessionClosedMessageHandler(SessionManagerSessionClosedMessage message)
		{
			// Reacts only when the closed session belongs to the watched secret; a null SecretId
			// never matches.
			if(_secretAccess?.Item1.Id == message.SecretId && message.SecretId != null)
			{
				var secretData = await this.GetSecretState(_secretAccess?.Item1);
				// Pending approval is treated like a denial: a denied timer message goes out and
				// the checkout timer is stopped.
				if (secretData.AccessSecretError == AccessSecretError.AccessDenied || secretData.AccessSecretError == AccessSecretError.SecretAccessApprovalPending)
				{
					var timerMessage = new SecretServerMessages.SecretServerSecretCheckoutTimerMessage(this, _secretAccess.Item1.Id)
					{
						SecretData = secretData,
						SecretAccessDenied = true
					};

					_logger.LogDebug("SecretServerSecretManager:SessionClosedMessageHandler Checkout request exists, no reason to continue checked out status timer. SessionClosedMessage session:{SessionId} error:{AccessSecretError}", message.SessionId, secretData.AccessSecretError);
					_msgSender.Publish<SecretServerMessages.SecretServerSecretCheckoutTimerMessage>(timerMessage);
					StopWatchingCheckoutTimerInner();
				}
			}
		}

		async Task SecretServerSecretCheckoutLoop()
		{
			try
			{
				// The secret is read once, so every tick polls this same secret even if
				// _secretAccess is replaced later.
				var secret = _secretAccess.Item1;

				_logger.LogDebug("SecretServerSecretTimerLoop:CheckedOut Timer Started - SSsecret:{SecretId}", secret.Id);

				while (!_cts.Token.IsCancellationRequested && !AppIsPauseTimers)
				{
					var message = new SecretServerMessages.SecretServerSecretCheckoutTimerMessage(this, secret.Id);
					var secretData = await this.GetSecretState(secret);
					// When my own checkout has zero or fewer minutes left, the secret is checked
					// in and its state is re-read, so the rest of the tick reports the state after
					// check-in.
					if (secretData.AccessSecretError == AccessSecretError.None && secretData.IsCheckedOutByMe == true && secretData.CheckOutMinutesRemaining <= 0)
					{
						await this.CheckinSecret(secret).ConfigureAwait(false);
						secretData = await this.GetSecretState(secret).ConfigureAwait(false);
					}

					if (secretData.AccessSecretError == AccessSecretError.AccessDenied || secretData.AccessSecretError == AccessSecretError.SecretAccessApprovalPending)
					{
						message = new SecretServerMessages.SecretServerSecretCheckoutTimerMessage(this, secret.Id)
						{
							SecretData = secretData,
							SecretAccessDenied = true
						};
						_logger.LogDebug("SecretServerSecretTimerLoop secret:{SecretId} access {AccessSecretError} stopping SSsecret timer", secret.Id, secretData.AccessSecretError);
						_msgSender.Publish(message);

						// Besides the timer message, an EndSecretServerSessionMessage carrying the
						// error is published, and the break then ends polling.
						var endSessionMessage = new SecretServerMessages.EndSecretServerSessionMessage(this, null, message: "Required Secret Server secret checkout was denied.", secret);
						endSessionMessage.AccessSecretError = secretData.AccessSecretError;
						_msgSender.Publish(endSessionMessage);

						break;
					}
					else
					{
						int? minutesRemaining;
						// minutesRemaining only feeds the tick log. For example, error None with
						// IsCheckedOutByMe true, or a double lock, logs CheckOutMinutesRemaining,
						// while error None when the secret is not checked out by me falls to
						// default and logs null.
						switch (secretData.AccessSecretError)
						{
							case var _ when secretData.AccessSecretError == AccessSecretError.None && secretData.IsCheckedOutByMe == true:
							case AccessSecretError.SecretAccessDoubleLock:
								minutesRemaining = secretData.CheckOutMinutesRemaining;
								break;
							case AccessSecretError.AccessDenied:
							case AccessSecretError.SecretAccessApprovalPending:
								minutesRemaining = secretData.CheckOutIntervalMinutes;
								break;
							default:
								minutesRemaining = null;
								break;
						}

						// A checkout user display name that is not blank marks the secret as
						// checked out by another user.
						bool checkedOutByAnotherUser = !string.IsNullOrWhiteSpace(secretData?.CheckedOutUserDisplayName);
						message = new SecretServerMessages.SecretServerSecretCheckoutTimerMessage(this, secret.Id) 
						{
							SecretData = secretData,
							CheckedoutByAnotherUser = checkedOutByAnotherUser
						};
						
						_logger.LogDebug("SecretServerSecretTimerLoop:CheckedOut Timer Tick - SSsecret:{SecretId}, MinutesRemaining:{MinutesRemaining}, checkedOutByAnotherUser:{CheckedOutByAnotherUser}", secret.Id, minutesRemaining, checkedOutByAnotherUser);

						_msgSender.Publish(message);
					}

					// Cancelling _cts during this wait throws OperationCanceledException, which is
					// caught below as a normal stop.
					await Task.Delay(20000, _cts.Token).ConfigureAwait(false);
				}
			}
			catch (OperationCanceledException)
			{
				_logger.LogDebug("SecretServerSecretTimerLoop:CheckedOut Timer Canceled - SSsecret:{SecretId}", _secretAccess?.Item1?.Id);
			}
			catch (Exception e)
			{
				// Any other failure also ends the loop and is logged at debug level with its
				// message.
				_logger.LogDebug($"SecretServerSecretTimerLoop:CheckedOut Timer Canceled - SSsecret:{_secretAccess?.Item1?.Id}: {e.Message}");
			}
		}
	}
}
