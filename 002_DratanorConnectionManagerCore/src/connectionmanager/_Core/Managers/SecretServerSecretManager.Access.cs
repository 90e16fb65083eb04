using System;
using System.Linq;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.SecretServer;
using Dratanor.ConnectionManager.SecretServer.Constants;
using Dratanor.ConnectionManager.SecretServer.Models;
using DryIoc;

namespace Dratanor.ConnectionManager.Core.Managers
{
    /// <summary>
    /// Members of SecretServerSecretManager that its parts and callers use and no part holds (written from their callers):
    /// the access wizard, the unlock entry, the secret state, the (secret, repository) handlers of UnlockSecretWithBulkData
    /// and the texts the parts read.
    /// </summary>
    internal partial class SecretServerSecretManager
    {
        public async Task<SecretServerSecret> AccessSecretWizard(SecretServerSecret secret, bool isHybrid = false)
        {
            secret = await GetSecret(secret, false).ConfigureAwait(false);

            // a secret checked out to the user is checked in when its checkout has run out, else its checkout is watched
            await GetSecretDataWithCheckoutRefresh(secret).ConfigureAwait(false);
            return secret;
        }

        public Task<SecretData> UnlockSecret(SecretServerSecret secret, AccessSecretError accessSecretError)
        {
            return UnlockSecretWithBulkData(secret, accessSecretError);
        }

        private Task<SecretData> GetSecretState(SecretServerSecret secret)
        {
            return AccessWithDataProvider(secret, (_, dataProvider) => dataProvider.GetSecretState(secret.Id));
        }

        private static string GetComputerName(SecretData secretData)
        {
            return secretData?.Properties?.FirstOrDefault(p => p.FieldSlugName == "machine")?.Value;
        }

        private bool AppIsPauseTimers => !_configurationManager.IsConfigurationUnlocked;

        private Task<SecretData> CheckinAndAccessSecret(SecretServerSecret secret, SecretRepository repository)
        {
            return AccessWithDataProvider(secret, (bulkData, dataProvider) => CheckoutSecret(bulkData, dataProvider, secret), repository);
        }

        private Task<SecretData> RequestApprovalAndAccessSecret(SecretServerSecret secret, SecretRepository repository)
        {
            return AccessWithDataProvider(secret, (bulkData, dataProvider) => RequestSecretAccess(bulkData, dataProvider, secret), repository);
        }

        private Task<SecretData> CommentAndAccessSecret(SecretServerSecret secret, SecretRepository repository, bool restricted)
        {
            return AccessWithDataProvider(secret, (bulkData, dataProvider) => UnlockSecret(restricted, bulkData, dataProvider, secret), repository);
        }

        private Task<SecretData> AccessRestrictedSecretData(SecretServerSecret secret, SecretRepository repository, bool invalidPassword)
        {
            return AccessWithDataProvider(secret, (bulkData, dataProvider) =>
            {
                if (invalidPassword)
                    bulkData.DoubleLockPassword = null;

                return AccessRestrictedSecretData(bulkData, secret, dataProvider);
            }, repository);
        }

        /// <summary>
        /// Runs an access step with a data provider connected to the secret's vault (in its own scope) and the unlock data
        /// that the secrets of a bulk open share.
        /// </summary>
        private async Task<SecretData> AccessWithDataProvider(SecretServerSecret secret,
            Func<BulkUnlockData, ISecretServerDataProvider, Task<SecretData>> access, SecretRepository repository = null)
        {
            repository ??= _secretRepositoriesProvider.GetRepository(secret.SecretRepositoryId);

            using var scope = _iocContainer.OpenScope();
            var dataProvider = scope.Resolve<ISecretServerDataProvider>();
            await dataProvider.Connect(repository).ConfigureAwait(false);

            var bulkData = secret.BulkOpenContext == null
                ? new BulkUnlockData()
                : secret.BulkOpenContext.SharedUnlockData ??= new BulkUnlockData();

            return await access(bulkData, dataProvider).ConfigureAwait(false);
        }

        private static class Strings
        {
            internal const string SecretServerVaultLockedError = "The Secret Server vault is locked.";
        }

        private static class Resources
        {
            internal const string SecretServerSecretManagerAccessDenied = "The access request for secret {SecretId} was not accepted: {ErrorMessage}";
        }

        /// <summary>The obfuscator's string table as the ExtendCheckout part reads it.</summary>
        private static class EncryptedStrings
        {
            internal static string Get(int offset) => A.c864de68df4cd3df2fa0aff28d28d2616.c2307e5884d02ae647a8821099679054b(offset);
        }
    }
}
