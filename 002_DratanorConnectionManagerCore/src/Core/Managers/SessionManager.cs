/*
 * Builds an opened session view model for a Secret Server secret and binds it to the caller's
 * session id. For a bulk-open secret, a trimmed copy is accessed through
 * _secretServerSecretManager, then unlocked repeatedly under bulkRequestLock until no access error
 * remains. The secret is then routed by type: ProtocolHandlerLauncherSecret goes through
 * CreateSubSession, and any other secret goes through StartSecretSession. Both paths set SessionId
 * and finish in OpenSession.
 */
using Microsoft.Extensions.Logging;

using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Repositories;
using Dratanor.ConnectionManager.Common.Services;
using Dratanor.ConnectionManager.Common.Services.Configuration;
using Dratanor.ConnectionManager.Common.Services.SessionRecording;
using Dratanor.ConnectionManager.Core.DataAccess.Repositories;
using Dratanor.ConnectionManager.Core.Exceptions;
using Dratanor.ConnectionManager.Core.Helpers;
using Dratanor.ConnectionManager.Core.Services;
using Dratanor.ConnectionManager.Core.ViewModels.Sessions;
using Dratanor.ConnectionManager.ExternalStorage.Services;
using Dratanor.ConnectionManager.LocalStorage.Services;
using Dratanor.ConnectionManager.SecretServer;
using Dratanor.ConnectionManager.SecretServer.Models;
using Dratanor.ConnectionManager.SecretServer.Services;
using Dratanor.ConnectionManager.SecretServer.Constants;
// using FolderRepository = Dratanor.ConnectionManager.Core.DataAccess.Repositories.FolderRepository; (names a type no part holds; unused here)

namespace Dratanor.ConnectionManager.Core.Managers;

public partial class SessionManager : ISessionManager
{
	public async Task<ISessionViewModel> CreateSession(string sessionId, SecretServerSecret secret)
	{
		_logger.LogDebug("Creating session for Secret Server Secret {sessionId}...", sessionId);

		if (secret.IsBulkOpen)
		{
			// The copy carries only the repository id, id, name and bulk-open context; its other
			// properties keep their defaults.
			var launchFromContextSecret = new SecretServerSecret()
			{
				SecretRepositoryId = secret.SecretRepositoryId,
				Id = secret.Id,
				Name = secret.Name,
				BulkOpenContext = secret.BulkOpenContext
			};
			SecretData bulkOpenSecret = await _secretServerSecretManager.AccessSecret(launchFromContextSecret).ConfigureAwait(false);

			// Each pass either clears the error, or throws when the error is one for which
			// IsAccessRequestRequired returns false.
			while (bulkOpenSecret.AccessSecretError != AccessSecretError.None)
			{
				if (!IsAccessRequestRequired(bulkOpenSecret.AccessSecretError))
				{
					throw new SecretAccessDeniedException();
				}
				try
				{
					// bulkRequestLock gates every unlock call. The finally block releases it even
					// when the unlock throws.
					await bulkRequestLock.WaitAsync().ConfigureAwait(false);
					bulkOpenSecret = await _secretServerSecretManager.UnlockSecretWithBulkData(launchFromContextSecret, bulkOpenSecret.AccessSecretError).ConfigureAwait(false);
				}
				finally
				{
					bulkRequestLock.Release();
				}

				// Rechecked after the unlock so that a new, non-requestable error throws here
				// instead of looping again.
				if (bulkOpenSecret.AccessSecretError != AccessSecretError.None && !IsAccessRequestRequired(bulkOpenSecret.AccessSecretError))
				{
					throw new SecretAccessDeniedException();
				}
			}
			// From here on, routing and OpenSession see the trimmed copy, not the caller's secret.
			secret = launchFromContextSecret;
		}

		if (secret is ProtocolHandlerLauncherSecret protocolHandlerLauncherSecret)
		{
			ISecretSession session = await CreateSubSession(protocolHandlerLauncherSecret).ConfigureAwait(false);
			// Binds the Secret Server session to the caller's id before opening, which the log
			// line below reports.
			session.SessionId = sessionId;
			_logger.LogDebug("Session for Secret Server Secret has been created. Secret Server Session {secretServerSessionId} and Session {sessionId} have been bound.", session.SecretServerSessionId, session.SessionId);
			ISessionViewModel result = await OpenSession(session, secret).ConfigureAwait(false);
			return result;
		}

		ISecretSession session2 = await StartSecretSession(secret, null, null).ConfigureAwait(false);
		session2.SessionId = sessionId;
		_logger.LogDebug("Session for Secret Server Secret has been created. Secret Server Session {secretServerSessionId} and Session {sessionId} have been bound.", session2.SecretServerSessionId, session2.SessionId);
		ISessionViewModel result2 = await OpenSession(session2, secret).ConfigureAwait(false);
		return result2;
	}
}
