/*
 * Resolves a pending access challenge for a Secret Server secret opened as part of a bulk open. It
 * rejects locked repositories, requires the secret's bulk-open context and gives that context a
 * shared unlock-data object, then connects a data provider resolved in a child resolver scope. The
 * provider is dispatched by challenge kind to a matching handler, and on success the secret is
 * updated from the returned data.
 */
using Dratanor.ConnectionManager.Common;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Security;
using Dratanor.ConnectionManager.LocalStorage;
using Dratanor.ConnectionManager.SecretServer;
using Dratanor.ConnectionManager.SecretServer.Constants;
using Dratanor.ConnectionManager.SecretServer.Models;
using DryIoc;
using MvvmCross;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
// using Dratanor.ConnectionManager.Core.Managers.Models.Localization; (no part holds it; a namespace of this name would hide another one the file names)
using Dratanor.ConnectionManager.Models;
namespace Dratanor.ConnectionManager.Core.Managers
{
    /// <inheritdoc/>
    internal partial class SecretServerSecretManager : ISecretServerSecretManager
    {
        #region Challenge

        /// <inheritdoc />
        public async Task<SecretData> HandleChallenge(SecretServerSecret secret, AccessSecretError initialPasswordsNeededResult)
        {
            var hostContainer = secret.SecretRepositoryId;
            var selectedRepository = RepositoryStore.GetRepository(hostContainer);
            // Throws before any provider is resolved or connected, so a locked repository never
            // reaches a handler.
            if (selectedRepository.IsLocked)
            {
                throw new InvalidOperationException("This repository is locked");
            }
            // A secret with no bulk-open context throws here.
            var bulkOpenContext = secret.BulkOpenContext ?? throw new InvalidOperationException("For bulk opening a BulkOpenContext is necessary for the secret");
            // The unlock data is created once and stored on the context, so every later call with
            // the same context passes the same instance to its handler.
            if (bulkOpenContext.SharedUnlockData == null)
            {
                bulkOpenContext.SharedUnlockData = new BulkUnlockData();
            }
            var bulkUnlockContext = bulkOpenContext.SharedUnlockData;
            SecretData data = null;
            //Scope for a request
            using (var child = ResolverContext.OpenScope(Container))
            {
                var cf = child.Resolve<ISecretServerDataProvider>(); ;
                // Connecting comes before the switch because each handler receives this
                // already-connected provider.
                await cf.Connect(selectedRepository).ConfigureAwait(false);
                var accessError = initialPasswordsNeededResult;
                switch (accessError)
                {
                    case AccessSecretError.NeedsApproval:
                        data = await HandleApprovePasswordsNeededResult(cf, secret, bulkUnlockContext).ConfigureAwait(false);
                        break;
                    case AccessSecretError.NeedsApprovalWithMFA:
                        data = await HandleApproveAndMfaPasswordsNeededResult(cf, secret, bulkUnlockContext).ConfigureAwait(false);
                        break;
                    case AccessSecretError.NeedsMFA:
                        // The plain MFA case and the out-of-band OTP case share one handler and
                        // differ only in the boolean flag (false here, true below).
                        data = await HandleMfaPasswordsNeededResult(cf, secret, bulkUnlockContext, false).ConfigureAwait(false);
                        break;
                    case AccessSecretError.NeedsMFAWithReason:
                        data = await HandleMfaWithReasonPasswordsNeededResult(cf, secret, bulkUnlockContext).ConfigureAwait(false);
                        break;
                    case AccessSecretError.NeedsMFAWithOutOfBandOTP:
                        data = await HandleMfaPasswordsNeededResult(cf, secret, bulkUnlockContext, true).ConfigureAwait(false);
                        break;
                    // This challenge kind is not handled and always throws.
                    case AccessSecretError.NeedsApprovalForCheckedOutSecret:
                        throw new NotSupportedException("Access request for checked out password requires Team Password Vault 10.9");
                    default:
                        throw new NotSupportedException($"Application Error: Unknown AccessSecretError {initialPasswordsNeededResult}");
                }
                // Launchers and computer name are copied onto the secret only when the handler
                // reports success.
                if (data != null && data.AccessSecretError == AccessSecretError.Success)
                {
                    secret.Launchers = data.Launchers;
                    secret.ComputerName = FindComputerNameFromSecretData(data);
                }
            }
            // Non-success results are returned unchanged, and so is a null result.
            return data;
        }
        #endregion
    }
}
