using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.AppAttributes;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.Enums;
using Dratanor.ConnectionManager.Core.Managers.EventArgs;
using Dratanor.ConnectionManager.Core.Navigation.ExternalDataProviders;
using Dratanor.ConnectionManager.LocalStorage;
using Dratanor.ConnectionManager.SecretServer;
using Dratanor.ConnectionManager.SecretServer.Constants;
using Dratanor.ConnectionManager.SecretServer.Models;
using MvvmCross.Navigation;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;

namespace Dratanor.ConnectionManager.Core.Managers
{
    [AppLockManager(AppLockManagerTypes.SecretServerSecretManager)]
    internal partial class SecretServerSecretManager : ISecretServerSecretManager
    {
        #region [ ISecretManager ]

        /// <summary>
        /// Check Out Secret
        /// </summary>
        /// <param name="bulkUnlockData"></param>
        /// <param name="dataProvider"></param>
        /// <param name="secret"></param>
        /// <returns></returns>
        public async Task<SecretData> CheckoutSecret(BulkUnlockData bulkUnlockData, ISecretServerDataProvider dataProvider, SecretServerSecret secret)
        {
            SecretData secretData;

            //Check out secret directly if checkout was already confirmed in bulk unlock
            if(bulkUnlockData.CheckoutConfirmed)
            {
                secretData = await dataProvider.CheckoutSecret(secret).ConfigureAwait(false);
            }
            else
            {
                var res = await _navigationService.Navigate<SecretCheckoutRequiredDialogViewModel, UnlockSecretRequest, UnlockSecretResponse>(new UnlockSecretRequest() { DataProvider = dataProvider, Secret = secret, IsCheckoutRequired = true }).ConfigureAwait(false);
                if (!res.Result) throw new OperationCanceledException();

                //If checkout was successfull save this status for bulk unlock
                secretData = res.SecretData;
                bulkUnlockData.CheckoutConfirmed = true;
            }

            //Get restricted secret data
            if(secretData?.AccessSecretError == AccessSecretError.None)
            {
                var restrictedData = await dataProvider.GetRestrictedSecretData(new RestrictSecret() { SecretId = ((SecretRepositoryEntity)secret).Id }).ConfigureAwait(false);
                secretData.Properties = restrictedData.Properties;
                secretData.AccessSecretError = restrictedData.AccessSecretError;
                secretData.ErrorMessage = restrictedData.ErrorMessage;
                secretData.Launchers = restrictedData.Launchers;
                secretData.IsCheckedOutByMe = restrictedData.IsCheckedOutByMe;

                //Update computer name and files detection status
                ((Secret)secret).ComputerName = GetComputerName(secretData);
                ((Secret)secret).Launchers = secretData.Launchers;
#if CORE_OTHER_VERSION // attachment detection and launcher compatibility check: no part holds them
                TryDetectAttachmentInVaultFiles();
                CheckForCompatibleLaunchers(secret, secretData);
#endif
            }

            return secretData;
        }

        /// <summary>
        /// Unlock Secret
        /// </summary>
        /// <param name="restricted"></param>
        /// <param name="bulkUnlockData"></param>
        /// <param name="dataProvider"></param>
        /// <param name="secret"></param>
        /// <returns></returns>
        public async Task<SecretData> UnlockSecret(bool restricted, BulkUnlockData bulkUnlockData, ISecretServerDataProvider dataProvider, SecretServerSecret secret)
        {
            SecretData secretData;

            //If secret is unloacked using bulk operations
            if(bulkUnlockData.HasCommentData)
            {
                secretData = await dataProvider.GetRestrictedSecretData(new RestrictSecret() { SecretId = ((SecretRepositoryEntity)secret).Id, Comment = bulkUnlockData.Comment, TicketSystemId = bulkUnlockData.TicketSystemId, TicketNumber = bulkUnlockData.TicketNumber, ForseCheckout = restricted }).ConfigureAwait(false);
            }
            else
            {
                //Request for secret comments
                var parameters = new UnlockSecretRequest
                {
                    DataProvider = dataProvider,
                    Secret = secret,
                    IsCheckoutRequired = restricted,
                    TicketSystems = (await dataProvider.GetTicketSystems().ConfigureAwait(false)).ToArray(),
                    User = dataProvider.GetCurrentUser()
                };

                var result = await _navigationService.Navigate<SecretCommentRequiredDialogViewModel, UnlockSecretRequest, UnlockSecretResponse>(parameters).ConfigureAwait(false);
                if (!result.Result) throw new OperationCanceledException();

                secretData = result.SecretData;

                //Save comment for following secrets in bulk operation
                if (result.UnlockData != null)
                {
                    bulkUnlockData.Comment = result.UnlockData.Comment;
                    bulkUnlockData.TicketSystemId = result.UnlockData.TicketSystemId;
                    bulkUnlockData.TicketNumber = result.UnlockData.TicketNumber;
                }
            }

            if(secretData != null && secretData.AccessSecretError == AccessSecretError.None)
            {
                ((Secret)secret).Launchers = secretData.Launchers;
                ((Secret)secret).ComputerName = GetComputerName(secretData);
#if CORE_OTHER_VERSION // attachment detection and launcher compatibility check: no part holds them
                TryDetectAttachmentInVaultFiles();
                CheckForCompatibleLaunchers(secret, secretData);
#endif
            }

            return secretData;
        }


        #endregion
    }
}
