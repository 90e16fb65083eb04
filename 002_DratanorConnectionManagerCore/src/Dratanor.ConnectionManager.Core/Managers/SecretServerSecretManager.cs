using Dratanor.ConnectionManager.Common;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.SecretServer;
using Dratanor.ConnectionManager.SecretServer.Constants;
using Dratanor.ConnectionManager.SecretServer.Models;
using Dratanor.ConnectionManager.Core.Messages;
using DryIoc;
using MvvmCross.Plugin.JsonLocalization;
using System;
using System.Threading.Tasks;

namespace Dratanor.ConnectionManager.Core.Managers
{
#if CORE_SECOND_DECLARATION // second declaration: the interface is connectionmanager/ConnectionManager.Core/Managers/ISecretServerSecretManager.cs (same two members; base ISecretManager<> exists nowhere)
    public interface ISecretServerSecretManager : ISecretManager<
        SecretServerSecret,
        SecretServerSecretManagerSignInModel,
        SecretServerSecretManagerSignOutModel>
    {
        Task<SecretData> RequestAccessWithBulkData(SecretServerSecret secret);

        Task<SecretData> UnlockSecretWithBulkData(
            SecretServerSecret secret,
            AccessSecretError accessSecretError);
    }
#endif

    internal partial class SecretServerSecretManager : ISecretServerSecretManager
    {
        private async Task<SecretData> GetSecretDataWithCheckoutRefresh(SecretServerSecret secret)
        {
            SecretData secretData = await AccessSecret(secret);
            if (secretData.AccessSecretError != AccessSecretError.None || !secretData.IsCheckedOutByMe)
            {
                return secretData;
            }

            if (secretData.CheckOutMinutesRemaining <= 0)
            {
                await CheckinSecret(secret);
                secretData = await AccessSecret(secret);
                return secretData;
            }

            WatchForCheckoutTimer(secret, secretData);
            return secretData;
        }
    }
}
