/*
 * Reads a secret from its secret server repository and turns the server's access errors into user
 * prompts or a retry loop. AccessSecret rejects locked repositories, opens a container scope to
 * get a data provider, connects it, and reads the secret's state. For active secrets it merges in
 * restricted data, and a denied approval becomes AccessApproved when any request was approved.
 * GetSecret awaits GetUnlockedRepository, then AccessSecret, and either shows a notification
 * dialog and cancels or calls UnlockSecretWithBulkData until no error remains. Both methods write
 * launchers and computer name back onto the secret they were given.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.SecretServer;
using Dratanor.ConnectionManager.SecretServer.Constants;
using Dratanor.ConnectionManager.SecretServer.Models;
using DryIoc;
using MvvmCross.Navigation;

namespace Dratanor.ConnectionManager.Core.Managers
{
    internal partial class SecretServerSecretManager: ISecretServerSecretManager
    {
        public async Task<SecretData> AccessSecret(SecretServerSecret secret)
        {
            var secretRepository = _secretRepositoriesProvider.GetRepository(secret?.SecretRepositoryId);

            // Checked before any provider is resolved or connected, so a locked repository never
            // reaches the server.
            if (secretRepository.IsLocked)
            {
                throw new InvalidOperationException("The secret repository is locked.");
            }

            SecretData secretData = null;

            //We need to scope the resolver here so that we can instantiate singleton/scoped services from IOC
            using var resolver = _iocContainer.OpenScope();
            {
                var secretServerClient = resolver.Resolve<ISecretServerDataProvider>();
                await secretServerClient.Connect(secretRepository);

                // The state call decides the branch below; the restricted call later can still
                // change AccessSecretError, but the branch is already chosen.
                secretData = await secretServerClient.GetSecretState(secret.Id).ConfigureAwait(false);

                if (secretData.AccessSecretError == AccessSecretError.None)
                {
                    // Restricted data is fetched only when IsActive is exactly true; otherwise the
                    // state data is returned without these five fields merged.
                    if (secretData.IsActive == true)
                    {
                        var restrictedSecret = new RestrictSecret() { SecretId = secret.Id };
                        var restrictedSecretData = await secretServerClient.GetRestrictedSecretData(restrictedSecret).ConfigureAwait(false);
                        secretData.Properties = restrictedSecretData.Properties;
                        secretData.IsCheckedOutByMe = restrictedSecretData.IsCheckedOutByMe;
                        // This overwrites the error from the state call, so a secret that started
                        // at None can come back from here with a different error.
                        secretData.AccessSecretError = restrictedSecretData.AccessSecretError;
                        secretData.ErrorMessage = restrictedSecretData.ErrorMessage;
                        secretData.Launchers = restrictedSecretData.Launchers;
                    }

                    //Extract the computer name
                    secret.ComputerName = GetComputerName(secretData);
                    secret.Launchers = secretData.Launchers;
                }
                else if (secretData.AccessSecretError == AccessSecretError.SecretAccessApprovalDenied)
                {
                    //check if there was an approved request
                    var requests = await secretServerClient.GetSecretAccessRequests(secret.Id).ConfigureAwait(false);
                    
                    // A single approved request is enough to turn SecretAccessApprovalDenied into
                    // AccessApproved, which GetSecret answers with a dialog and cancellation.
                    if (requests.FirstOrDefault(r => r.IsApproved) != null)
                    {
                        secretData.AccessSecretError = AccessSecretError.AccessApproved;
                    }
                }
            }

            // Returned even when AccessSecretError is set; callers decide what each error means.
            return secretData;
            
        }

        public async Task<SecretServerSecret> GetSecret(SecretServerSecret secret, bool isCheckout)
        {
            SecretRepository secretRepository = await GetUnlockedRepository(secret.SecretRepositoryId).ConfigureAwait(false);

            SecretData secretData = await AccessSecret(secret).ConfigureAwait(false);

            // A checkout of an inactive secret, whether free or already checked out, shows a
            // prompt and then always cancels, whatever the dialog returns.
            if (isCheckout && secretData.IsActive == false
                && (secretData.AccessSecretError == AccessSecretError.None
                    || secretData.AccessSecretError == AccessSecretError.SecretCheckedOut))
            {
                //Ask user to request access
                var navigationResponse = await _navigationService
                    .Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(
                        new NotificationRequest(
                            Resource.Strings.SecretServerAskToRequestAccessMessage,
                            null, null, null,
                            Resource.Strings.Request,
                            null, null, Common.Constants.NotifyDialogIcon.Question)
                    ).ConfigureAwait(false);

                throw new OperationCanceledException();
            }

            // Each pass either cancels on AccessApproved, SecretAccessApprovalPending or
            // SecretCheckedOut, or hands any other error to UnlockSecretWithBulkData and re-checks
            // its result. For example, SecretAccessApprovalDenied with no approved request goes to
            // the unlock call, and a None result ends the loop.
            while (secretData.AccessSecretError != AccessSecretError.None)
            {
                if (secretData.AccessSecretError == AccessSecretError.AccessApproved)
                {
                    var navigationResponse = await _navigationService
                        .Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(
                            new NotificationRequest(
                                Resource.Strings.SecretServerCheckInBeforeAccessDateMessage, 
                                null,  null, null,
                                Resource.Strings.Request,
                                null, null, Common.Constants.NotifyDialogIcon.Question)
                        ).ConfigureAwait(false);

                    // The dialog response is not read; the call ends in cancellation whichever
                    // button was chosen.
                    throw new OperationCanceledException();
                }
                else if (secretData.AccessSecretError == AccessSecretError.SecretAccessApprovalPending)
                {
                    //Ask user to update request
                    var navigationResponse = await _navigationService
                        .Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(
                            new NotificationRequest(
                                Resource.Strings.SecretServerAskToUpdateRequestMessage,
                                null, null, null,
                                Resource.Strings.Request,
                                null, null, Common.Constants.NotifyDialogIcon.Question)
                        ).ConfigureAwait(false);

                    throw new OperationCanceledException();
                }
                else if (secretData.AccessSecretError == AccessSecretError.SecretCheckedOut)
                {
                    //Ask user to checkin item
                    var navigationResponse = await _navigationService
                        .Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(
                            new NotificationRequest(
                                Resource.Strings.SecretServerItemCheckedOutMessage,
                                null,  null, null,
                                Resource.Strings.Request,
                                null, null, Common.Constants.NotifyDialogIcon.Question)
                        ).ConfigureAwait(false);

                    throw new OperationCanceledException();
                }

                // The current error is passed in so the unlock step can react to it, and the loop
                // repeats with whatever error it returns.
                secretData = await UnlockSecretWithBulkData(secret, secretData.AccessSecretError, false).ConfigureAwait(false);
            }

            // Copied from the final secret data, which may come from the unlock call rather than
            // from AccessSecret.
            secret.Launchers = secretData.Launchers;
            secret.ComputerName = GetComputerName(secretData);

            return secret;
        }
    }
}
