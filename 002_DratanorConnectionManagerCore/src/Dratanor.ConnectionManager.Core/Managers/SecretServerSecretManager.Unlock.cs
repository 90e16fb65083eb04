using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.LocalStorage.Exceptions;
using Dratanor.ConnectionManager.SecretServer;
using Dratanor.ConnectionManager.SecretServer.Constants;
using Dratanor.ConnectionManager.SecretServer.Exceptions;
using Dratanor.ConnectionManager.SecretServer.Models;
using MvvmCross.Navigation;
using System;
using System.Net;
using System.Threading.Tasks;

namespace Dratanor.ConnectionManager.Core.Managers
{
    #region class

    /// <summary>
    /// Provides functionality to manage Secret Server secrets
    /// </summary>
    internal partial class SecretServerSecretManager : ISecretServerSecretManager
    {
        /// <summary>
        /// Unlock the secret according to the access error
        /// </summary>
        public async Task<SecretData> UnlockSecretWithBulkData(SecretServerSecret secret, AccessSecretError error, bool showInlineError = false)
        {
            SecretRepository repository = _secretRepositoriesProvider.GetRepository(secret.SecretRepositoryId);

            // repository shouldn't be locked before accessing its secrets
            if (repository.IsLocked)
                throw new InvalidOperationException("Access secrets from repostitory is locked");

            SecretData result = null;

            switch (error)
            {
                case AccessSecretError.AccessDenied:
                    throw new InvalidOperationException();

                case AccessSecretError.SecretCheckoutPending:
                    result = await CheckinAndAccessSecret(secret, repository).ConfigureAwait(false);
                    break;

                case AccessSecretError.SecretAccessApprovalDenied:
                    result = await RequestApprovalAndAccessSecret(secret, repository).ConfigureAwait(false);
                    break;

                case AccessSecretError.SecretAccessDoubleLock:
                    result = await AccessRestrictedSecretData(secret, repository, false).ConfigureAwait(false);
                    break;

                // the comment and MFA requirements of the 001 client
                case AccessSecretError.ValidateSecretAccessCommentRequired:
                case AccessSecretError.RequiresCheckoutAndComment:
                    result = await CommentAndAccessSecret(secret, repository, error == AccessSecretError.RequiresCheckoutAndComment).ConfigureAwait(false);
                    break;

                case AccessSecretError.SecretAccessMfaRequired:
                    result = await ChallengeMfaAndAccessSecret(secret).ConfigureAwait(false);
                    break;

#if CORE_OTHER_VERSION // errors the 001 client never reports; their handlers exist in no part
                case AccessSecretError.InvalidSecretDoubleLockPassword:
                    result = await AccessRestrictedSecretData(secret, repository, true).ConfigureAwait(false);
                    break;

                case AccessSecretError.InvalidUserPassword:
                    result = await UnlockUserRepositoryAndAccessSecret(secret, repository, showInlineError).ConfigureAwait(false);
                    break;

                case AccessSecretError.LicenseError:
                    result = await UnlockLicenseRepositoryAndAccessSecret(secret, repository, true).ConfigureAwait(false);
                    break;
#endif

                default:
                    throw new NotSupportedException();
            }

            return result!;
        }

        /// <summary>
        /// Access the secret which requires check in.
        /// </summary>
        private async Task<SecretData> AccessCheckedOutSecret(SecretServerSecret secret)
        {
            return await UnlockSecretWithBulkData(secret, AccessSecretError.SecretCheckoutPending).ConfigureAwait(false);
        }

        /// <summary>
        /// Access restricted secret data by requesting double lock password.
        /// </summary>
        private async Task<SecretData?> AccessRestrictedSecretData(BulkUnlockData bulkData, SecretServerSecret secret, ISecretServerDataProvider dataProvider)
        {
            SecretData? result;
            RestrictSecret restrictSecret = new RestrictSecret()
            {
                SecretId = secret.Id
            };

            // use the supplied double lock password, otherwise manager will wait for "Double Lock" dialog to be closed
            if (bulkData.HasDoubleLockData)
            {
                restrictSecret.DoubleLockPassword = new NetworkCredential(string.Empty, bulkData.DoubleLockPassword).Password;
                result = await dataProvider.GetRestrictedSecretData(restrictSecret).ConfigureAwait(false);
            }
            else
            {
                UnlockSecretRequest request = new UnlockSecretRequest
                {
                    DataProvider = dataProvider,
                    Secret = secret,
                    User = dataProvider.GetCurrentUser()
                };

                UnlockSecretResponse response = await _navigationService.Navigate<SecretDoubleLockAccessDialogViewModel, UnlockSecretRequest, UnlockSecretResponse>(request).ConfigureAwait(false);

                if (!response.Result)
                    throw new OperationCanceledException();

                result = response.SecretData;
                if (response.UnlockData?.DoubleLockPassword != null)
                {
                    bulkData.DoubleLockPassword = response.UnlockData.DoubleLockPassword;
                }
                else if (response.Password != null)
                {
                    // secret doesn't have "DoubleLockPassword", perhaps "UserPassword" has been entered
                    bulkData.DoubleLockPassword = response.Password;
                }
            }

            return result;
        }

        /// <summary>
        /// Get the Secret Server repository, unlocking it when it is locked.
        /// </summary>
        private async Task<SecretRepository> GetUnlockedRepository(string repositoryId)
        {
            SecretRepository repository;
            try
            {
                repository = _secretRepositoriesProvider.GetRepository(repositoryId);
            }
            catch (EntityNotFoundException)
            {
                throw new SecretServerEntityNotFoundException();
            }

            if (repository.Type != SecretRepositoryType.SecretServer)
                throw new NotSupportedException();

            if (repository.IsLocked)
            {
                await _configurationManager.UnlockRepository(repositoryId).ConfigureAwait(false);
                repository = _secretRepositoriesProvider.GetRepository(repositoryId);

                // wasn't unlocked
                if (repository.IsLocked)
                    throw new OperationCanceledException();
            }

            return repository;
        }
    }

    #endregion
}
