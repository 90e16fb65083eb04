/*
 * Opens a stored secret as a session and registers it under the caller's session id.
 * OpenSecretAsync picks a path by secret type: RDP and SSH secrets go through
 * OpenLocalSecretAsync, which loads their credentials and opens either a hybrid session (when
 * those credentials point to Secret Server) or a plain local one, while Secret Server secrets go
 * to OpenSecretServerSecretAsync. The hybrid path combines the local secret with its linked server
 * secret. A cancelled view model stops registration and yields false.
 */
using System;
using System.Security;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Models;
using System.Collections.Concurrent;
using Dratanor.ConnectionManager.Common.Models.Security;
using Dratanor.ConnectionManager.Common.Utils;
using Dratanor.ConnectionManager.Core.Exceptions;
using Dratanor.ConnectionManager.Core.Extensions;
using Dratanor.ConnectionManager.Core.Managers.Shares;
using Dratanor.ConnectionManager.Core.ViewModels.Sessions;
using Dratanor.ConnectionManager.FilterFactory.FilterModels;
using Dratanor.ConnectionManager.LocalStorage;
using Dratanor.ConnectionManager.LocalStorage.WindowsAPICodePack.Shell;
using Dratanor.ConnectionManager.SecretServer;
using Dratanor.ConnectionManager.SecretServer.Constants;
using Dratanor.ConnectionManager.SecretServer.Exceptions;
using Dratanor.ConnectionManager.SecureStrings;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Dratanor.ConnectionManager.Core.Managers
{
    /// <summary>
    /// A session manager responsible for the creation of sessions and registering, unregistering and maintaining information on open sessions.
    /// </summary>
    public partial class SessionManager : ISessionManager
    {
        private async Task<ISessionViewModel> OpenHybridSecretAsync(Secret secret, string sessionId)
        {
            var credentials = secret.Credentials as SecretServerCredentials;
            // The clone is taken before any access so the view model can keep the local secret as
            // it was passed in.
            var sourceSecret = SecretExtensions.CloneSecret(secret, _mapper);

            // Without a repository id the linked server secret cannot be located, so it is
            // reported as not found.
            if (string.IsNullOrEmpty(credentials.SecretRepositoryId))
            {
                throw new SecretServerEntityNotFoundException();
            }

            var secretServerSecret = new SecretServerSecret
            {
                SecretRepositoryId = credentials.SecretRepositoryId,
                BulkOpenContext = secret.BulkOpenContext,
                Name = credentials.SecretName,
                Id = credentials.SecretId
            };

            // Bulk opens call AccessSecret and fail on any error other than None; single opens use
            // AccessSecretWizard, whose returned secret replaces the lookup object.
            if (secret.IsBulkOpen)
            {
                var secretData = await _secretServerSecretManager.AccessSecret(secretServerSecret).ConfigureAwait(false);
                if (secretData.AccessSecretError != AccessSecretError.None)
                {
                    throw new SecretAccessDeniedException();
                }
            }
            else
            {
                secretServerSecret = await _secretServerSecretManager.AccessSecretWizard(secretServerSecret, true).ConfigureAwait(false);
            }

            // The cast requires the incoming secret to be a LocalSecret; the session merges it
            // with the accessed server secret.
            var session = await CreateSecretSessionAsync((LocalSecret)secret, secretServerSecret, false).ConfigureAwait(false);
            // The id is set after creation so the session carries the id chosen by the caller.
            session.SessionId = sessionId;

            var viewModel = await CreateSessionViewModelAsync(session, secretServerSecret).ConfigureAwait(false);
            viewModel.SourceSecret = sourceSecret;
            (viewModel as ISecretSessionViewModel).IsHybridSession = true;
            return viewModel;
        }

        private async Task<ISessionViewModel> OpenLocalSecretAsync(Secret secret, string sessionId)
        {
            var bulkOpenContext = secret.BulkOpenContext;
            // The bulk-open context is saved before loading and put back afterwards, so it stays
            // on whatever object the loader returns.
            secret = await _credentialsManager.LoadCredentialsToSecret(secret);
            secret.BulkOpenContext = bulkOpenContext;

            // Within a group bulk open only SSH secrets continue; any other type cancels the
            // operation.
            if (bulkOpenContext?.Group != null && !(secret is SshSecret))
            {
                throw new OperationCanceledException();
            }

            // Credentials of type SecretServer mean the local entry is only a link, so the hybrid
            // path fetches the real secret.
            if (secret?.Credentials?.CredentialsType == CredentialsType.SecretServer)
            {
                return await OpenHybridSecretAsync(secret, sessionId).ConfigureAwait(false);
            }

            return await OpenLocalSessionAsync(secret, sessionId).ConfigureAwait(false);
        }

        private async Task<bool> OpenSecretAsync(Secret secret, string sessionId)
        {
            ISessionViewModel viewModel;
            switch (secret.Type)
            {
                case SecretType.Rdp:
                case SecretType.Ssh:
                    viewModel = await OpenLocalSecretAsync(secret, sessionId).ConfigureAwait(false);
                    break;
                case SecretType.SecretServer:
                    viewModel = await OpenSecretServerSecretAsync(secret as SecretServerSecret, sessionId).ConfigureAwait(false);
                    break;
                default:
                    // Types other than RDP, SSH and SecretServer have no open path.
                    throw new NotSupportedException();
            }

            // A cancelled view model means the user backed out, so nothing is registered and false
            // is returned.
            if (viewModel is CancelledSessionViewModel)
            {
                return false;
            }

            // Registration keeps the original secret alongside the view model under the same
            // session id.
            await RegisterSessionAsync(sessionId, viewModel, secret).ConfigureAwait(false);
            return true;
        }
    }
}
