using System.Collections.Concurrent;
using AutoMapper;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Managers;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Repositories;
using Dratanor.ConnectionManager.Core.Commands;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.Managers.Base;
using Dratanor.ConnectionManager.SecretServer;
using Dratanor.ConnectionManager.SecretServer.Constants;
using Dratanor.ConnectionManager.SecretServer.Models;
using Dratanor.ConnectionManager.WebPasswords.Common.Models;
using DryIoc;
using MvvmCross.Navigation;

namespace Dratanor.ConnectionManager.Core.Managers;

internal partial class SecretServerSecretManager : ISecretServerSecretManager
{
#if CORE_DUPLICATE // built once: Dratanor.ConnectionManager.Core/Managers/SecretServerSecretManager.Unlock.cs (AccessRestrictedSecretData) and .2.cs (CheckoutSecret), which keep the bulk unlock data
    private async Task<SecretData?> GetDoubleLockSecret(SecretServerSecret secret, SecretRepository? repository)
    {
        using var scope = _iocContainer.OpenScope();

        var unlockSecretRequest = new UnlockSecretRequest
                                  {
                                      DataProvider = scope.Resolve<ISecretServerDataProvider>(),
                                      Secret = secret,
                                  };

        await unlockSecretRequest.DataProvider.Connect(repository).ConfigureAwait(false);
        unlockSecretRequest.User = unlockSecretRequest.DataProvider.GetCurrentUser();

        var result = await _mvx.Navigate<SecretDoubleLockAccessDialogViewModel, UnlockSecretRequest, UnlockSecretResponse>(unlockSecretRequest).ConfigureAwait(false);
        if (!result.Result)
        {
            throw new OperationCanceledException();
        }

        var secretData = result.SecretData;

        if (secretData.AccessSecretError == AccessSecretError.None)
        {
            _doubleLockPasswords[secret.SecretRepositoryId] = result.Password;
            secret.Launchers = secretData.Launchers;
            secret.ComputerName = GetResolvedComputerName(secretData);
        }

        return secretData;
    }

    private async Task<SecretData?> GetSecret(SecretServerSecret secret, SecretRepository? repository, bool forceCheckout)
    {
        using var scope = _iocContainer.OpenScope();

        var dataProvider = scope.Resolve<ISecretServerDataProvider>();
        await dataProvider.Connect(repository).ConfigureAwait(false);

        SecretData? secretData;
        if (forceCheckout)
        {
            secretData = await dataProvider.CheckoutSecret(secret).ConfigureAwait(false);
        }
        else
        {
            var unlockSecretRequest = new UnlockSecretRequest
                                      {
                                          DataProvider = dataProvider,
                                          Secret = secret,
                                          IsCheckoutRequired = true,
                                      };

            var result = await _mvx.Navigate<SecretCheckoutRequiredDialogViewModel, UnlockSecretRequest, UnlockSecretResponse>(unlockSecretRequest).ConfigureAwait(false);
            if (!result.Result)
            {
                throw new OperationCanceledException();
            }

            secretData = result.SecretData;
        }

        if (secretData.AccessSecretError == AccessSecretError.None)
        {
            var restrictSecret = new RestrictSecret
                                 {
                                     SecretId = secret.Id,
                                 };

            var secretRestrictedData = await dataProvider.GetRestrictedSecretData(restrictSecret).ConfigureAwait(false);

            secretData.Properties = secretRestrictedData.Properties;
            secretData.AccessSecretError = secretRestrictedData.AccessSecretError;
            secretData.ErrorMessage = secretRestrictedData.ErrorMessage;
            secretData.Launchers = secretRestrictedData.Launchers;
            secretData.IsCheckedOutByMe = secretRestrictedData.IsCheckedOutByMe;

            secret.ComputerName = GetResolvedComputerName(secretData);
            secret.Launchers = secretData.Launchers;

            ResetPAMSession();
            UpdateSecretProperties(secret, secretData);
        }

        return secretData;
    }
#endif

    public async Task<SecretData> ChallengeMfaAndAccessSecret(SecretServerSecret secret)
    {
        await ChallengeMfaSecret(secret);

        var data = await AccessSecret(secret);
        if (data.AccessSecretError == AccessSecretError.None)
        {
            secret.ComputerName = GetComputerName(data);
            secret.Launchers = data.Launchers;
        }

        return data;
    }
}
