using System;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Utils;
using Dratanor.ConnectionManager.Core.Messages;
using Dratanor.ConnectionManager.Core.ViewModels.Sessions;
using Dratanor.ConnectionManager.LocalStorage.Exceptions;
using Dratanor.ConnectionManager.SecretServer.Exceptions;
using Microsoft.Extensions.Logging;

namespace Dratanor.ConnectionManager.Core.Managers
{
    public partial class SessionManager
    {
        /// <summary>
        /// Accesses and launches a secret.
        /// </summary>
        /// <param name="secret">The secret to access.</param>
        /// <param name="sessionID">The ID of the analytics session.</param>
        /// <returns>true if the secret has been launched, false otherwise.</returns>
        public async Task<bool> AccessSecret (RecentSecret secret, string sessionID)
        {
            var shouldDelete = false;

            try {
                Secret fullSecret = null;

                // If the secret is a SecretServerRecentSecret, use
                // AccessSecretWizard to retrieve it first.
                if (secret.IsSecretServerSecret ()) {
                    fullSecret = await this.accessSecretManager.AccessSecretWizard (new SecretServerSecret () {
                            SecretRepositoryId = secret.SecretRepositoryId,
                            Id = secret.Id,
                            Name = secret.Name
                        })
                        .ConfigureAwait (false);
                } else {
                    // Use the secret repository to retrieve a full secret.

                    if (!this.secretRepositories.TryGetValue (secret.SecretRepositoryId,
                            out var repository)) {
                        repository = this.MapSecretServerRepository (secret.SecretRepositoryId);
                    }

                    fullSecret = await repository.GetSecret (secret.Id).ConfigureAwait (false);
                }

                var result = await this.AccessSecret (fullSecret, sessionID)
                    .ConfigureAwait (false);
                return result;
            } catch (EntityNotFoundException e) {
                shouldDelete = true;
                throw e;
            } catch (SecretServerEntityNotFoundException e) {
                shouldDelete = true;
                throw e;
            } finally {
                if (shouldDelete) {
                    this.recentSecretsRepository.DeleteRecentSecret (secret);
                    this.MessengerPublisher.Publish (new RecentSecretDeletedMessage (this,
                        secret.SecretRepositoryId, secret.Id));
                }
            }
        }
        
        /// <summary>
        /// Terminates the session associated with the specified ID.
        /// </summary>
        /// <param name="sessionID">The ID of the session to terminate.</param>
        public async Task CheckinSession(string sessionID)
        {
            try
            {
                if (sessionVms.TryGetValue(sessionID, out var session))
                {
                    // If this is an SS session, check it in SS
                    if (session is ISecretSessionViewModel secretSession)
                    {
                        await this.EndSecretServerSession(secretSession.SecretSession);
                    }
                }
            }
            catch (Exception e)
            {
                this._logger.LogError("Error stopping Session VM: {0}", e);
            }
        }
    }
}
