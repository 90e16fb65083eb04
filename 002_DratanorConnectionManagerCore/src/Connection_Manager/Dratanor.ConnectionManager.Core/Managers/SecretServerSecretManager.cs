using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.Utils;
using Dratanor.ConnectionManager.SecretServer;
using Dratanor.ConnectionManager.SecretServer.Constants;
using Dratanor.ConnectionManager.SecretServer.Models;
using DryIoc;
using System;
using System.Linq;
using Microsoft.Extensions.Logging;
using MvvmCross.Navigation;
using System.Threading.Tasks;
using MvvmCross.Plugin.Messenger;
using Dratanor.ConnectionManager.Core.Services.Reporting;
using Dratanor.ConnectionManager.Core.Constants;
using System.Threading.Channels;

namespace Dratanor.ConnectionManager.Core.Managers
{
    internal partial class SecretServerSecretManager : ISecretServerSecretManager
    {
        public async Task CheckinSecret(SecretServerSecret secret)
        {
            var repository = _secretRepositoriesProvider.GetRepository(secret.SecretRepositoryId);
            if (repository.IsLocked)
            {
                throw new InvalidOperationException(Strings.SecretServerVaultLockedError);
            }

            using var scope = DryIoc.ResolverContext.OpenScope(_iocContainer);

            var ssProvider = scope.Resolve<ISecretServerDataProvider>();

            await (ssProvider.Connect((SecretRepository)repository)).ConfigureAwait(false);

            await ssProvider.CheckinSecret(secret.Id).ConfigureAwait(false);
        }

        public async Task ChallengeMfaSecret(SecretServerSecret secret)
        {
            var repository = _secretRepositoriesProvider.GetRepository(secret?.SecretRepositoryId) as SecretServerRepository;
            if (repository.IsLocked)
            {
                throw new InvalidOperationException(Strings.SecretServerVaultLockedError);
            }

            using var timeoutState = await AppWaitState.CreateWaitState(_appWaitStateManager);

            using var scope = DryIoc.ResolverContext.OpenScope(_iocContainer);

            var ssProvider = scope.Resolve<ISecretServerDataProvider>();

            await ssProvider.Connect(repository);

            await ssProvider.ChallengeMfaSecret(secret);
        }

#if CORE_OTHER_VERSION // no caller; written against another version (access request ModifiedDate, statuses InUse/RequiresApproval)
        public async Task<SecretData> RequestSecretData(SecretServerSecret secret)
        {
            var repository = _secretRepositoriesProvider.GetRepository(secret.SecretRepositoryId);
            if (repository.IsLocked)
            {
                throw new InvalidOperationException(Strings.SecretServerVaultLockedError);
            }

            SecretData secretData = null;
            using var scope = DryIoc.ResolverContext.OpenScope(_iocContainer);

            var ssProvider = scope.Resolve<ISecretServerDataProvider>();

            await (ssProvider.Connect(repository)).ConfigureAwait(false);

            var secretAccesses = (await ssProvider.GetSecretAccessRequests(secret.Id).ConfigureAwait(false)).Where(WhitelistedAccessRequeststatus.Contains).OrderBy(s => s.ModifiedDate).ToList();

            var accessRequest = secretAccesses.FirstOrDefault();
            if (accessRequest is not null)
            {
                accessRequest = await (ssProvider.CancelSecretAccessRequest(accessRequest.Id)).ConfigureAwait(false);
            }

            secretData = await ssProvider.GetRestrictedSecretData(new RestrictSecret { SecretId = secret.Id }).ConfigureAwait(false);

            if (secretData.AccessSecretError is AccessSecretError.RequiresApproval &&
                accessRequest is not null &&
                accessRequest.IsCanceled &&
                secretAccesses.Count > 1)
            {
                secretData.AccessSecretError = AccessSecretError.InUse;
            }
            else if(secretData.AccessSecretError is AccessSecretError.NoError)
            {
                secret.Launchers = secretData.Launchers;
                secret.ComputerName = GetComputerName(secretData);
            }
            return secretData;
        }
#endif
    }
}
