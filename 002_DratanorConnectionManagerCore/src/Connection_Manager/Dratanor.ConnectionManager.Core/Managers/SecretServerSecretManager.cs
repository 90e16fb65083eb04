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
#if CORE_DUPLICATE // built once: connectionmanager/_Core/Managers/SecretServerSecretManager.cs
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
#endif

        public async Task ChallengeMFASecret(SecretServerSecret secret)
        {
            var repository = _secretRepositoriesProvider.GetRepository(secret?.SecretRepositoryId) as SecretServerRepository;
            if (repository.IsLocked)
            {
                throw new InvalidOperationException(Strings.SecretServerVaultLockedError);
            }

            using var timeoutState = await AppWaitState.CreateWaitState(_waitStateTimeout);

            using var scope = DryIoc.ResolverContext.OpenScope(_iocContainer);

            var ssProvider = scope.Resolve<ISecretServerDataProvider>();

            await ssProvider.Connect(repository);

            await ssProvider.ChallengeMfaSecret(secret);
        }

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
    }
}
