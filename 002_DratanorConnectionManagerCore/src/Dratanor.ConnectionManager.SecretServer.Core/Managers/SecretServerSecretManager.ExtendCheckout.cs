/*
 * Runs the Secret Server checkout-extension and access-request steps for a secret.
 * ExtendCheckoutSecret rejects a locked repository and asks the user for text in a dialog. In a
 * new container scope it then resolves a data provider, connects it to the secret's repository and
 * sends the extension with that text. RequestSecretAccess either reuses the access details already
 * held in shared BulkUnlockData or shows an access-request dialog, copying the entered details
 * back into that object. It then reports a denied approval as pending while a request is still
 * open. GetDoubleLockedSecretData fetches restricted secret data with a double-lock password.
 */
using System;
using System.Linq;
using DryIoc;
using MvvmCross.Navigation;

namespace Dratanor.ConnectionManager.Core.Managers
{
    internal partial class SecretServerSecretManager : Dratanor.ConnectionManager.Core.Managers.ISecretServerSecretManager
    {
        public async global::System.Threading.Tasks.Task<global::Dratanor.ConnectionManager.SecretServer.Models.SecretServer.SecretCheckOutExtensionResponse> ExtendCheckoutSecret(global::Dratanor.ConnectionManager.Common.Models.SecretServerSecret secret)
        {
          global::Dratanor.ConnectionManager.SecretServer.Models.SecretServer.SecretCheckOutExtensionResponse result = default;
          // The lock check runs before any dialog, so a locked repository fails at once and the
          // user is never prompted.
          var repository = _secretRepositoriesProvider.GetRepository(secret.SecretRepositoryId);
          if (repository.IsLocked)
          {
            throw new global::System.InvalidOperationException(EncryptedStrings.Get(13014));
          }

          // The scope covers the dialog and both provider calls and is disposed afterwards, so the
          // resolved provider is used only for this one extension.
          using (var scope = _iocContainer.OpenScope())
          {
            var request = new global::Dratanor.ConnectionManager.Core.Dialogs.Interactions.EnterTextRequest()
            {
              // All three dialog texts use the same first localization key, each with its own
              // second key.
              CaptionText = _localization.GetText(EncryptedStrings.Get(13283),
                EncryptedStrings.Get(13332)),
              LabelText = _localization.GetText(EncryptedStrings.Get(13283),
                EncryptedStrings.Get(13395)),
              OkButtonText = _localization.GetText(EncryptedStrings.Get(13283),
                EncryptedStrings.Get(13456))
            };

            var response = await _navigationService
              .Navigate<global::Dratanor.ConnectionManager.Core.Dialogs.ViewModels
                .EnterTextDialogViewModel, global::Dratanor.ConnectionManager.Core.Dialogs.Interactions.EnterTextRequest,
                global::Dratanor.ConnectionManager.Core.Dialogs.Interactions.EnterTextResponse>(request).ConfigureAwait(false);

            if (response.Result)
            {
              var dataProvider = scope.Resolve<global::Dratanor.ConnectionManager.SecretServer.ISecretServerDataProvider>();
              // Connect is awaited before the extension call so that the provider is attached to
              // the secret's repository when the request is sent.
              await dataProvider.Connect(repository).ConfigureAwait(false);
              result = await dataProvider.ExtendCheckoutSecret(secret.Id, response.Text).ConfigureAwait(false);
            }
            else
            {
              // Dismissing the dialog surfaces as OperationCanceledException, not as a default
              // result.
              throw new OperationCanceledException();
            }
          }

          return result;
        }

        private async global::System.Threading.Tasks.Task<global::Dratanor.ConnectionManager.SecretServer.Models.SecretData> GetDoubleLockedSecretData(global::Dratanor.ConnectionManager.SecretServer.ISecretServerDataProvider dataProvider, global::Dratanor.ConnectionManager.Common.Models.SecretServerSecret secret, global::System.Security.SecureString doubleLockPassword)
        {
          global::Dratanor.ConnectionManager.SecretServer.Models.SecretData result = default;
          try
          {
            var restrictSecret = new global::Dratanor.ConnectionManager.SecretServer.Models.RestrictSecret()
            {
              SecretId = secret.Id,
              DoubleLockPassword = new global::System.Net.NetworkCredential(string.Empty, doubleLockPassword).Password
            };
            // Any exception from this call or from building the request is caught below and leaves
            // result at its default, so callers get null rather than an exception.
            result = await dataProvider.GetRestrictedSecretData(restrictSecret).ConfigureAwait(false);
          }
          catch (global::System.Exception)
          {
          }

          return result;
        }

        private async global::System.Threading.Tasks.Task<global::Dratanor.ConnectionManager.SecretServer.Models.SecretData> RequestSecretAccess(global::Dratanor.ConnectionManager.Common.Models.BulkUnlockData unlockData, global::Dratanor.ConnectionManager.SecretServer.ISecretServerDataProvider dataProvider, global::Dratanor.ConnectionManager.Common.Models.SecretServerSecret secret)
        {
          global::Dratanor.ConnectionManager.SecretServer.Models.SecretData result = default;
          // When the shared unlock data already holds access-request details, no dialog is shown
          // and the bulk path is used.
          if (unlockData.HasAccessRequestData)
          {
            result = await RequestBulkSecretAccess(secret, unlockData, dataProvider).ConfigureAwait(false);
          }
          else
          {
            var request = new global::Dratanor.ConnectionManager.Core.Dialogs.Interactions.UnlockSecretRequest()
            {
              DataProvider = dataProvider,
              Secret = secret
            };
            // Ticket systems and the current user are loaded before navigation so the dialog can
            // offer them.
            request.TicketSystems = (await dataProvider.GetTicketSystems().ConfigureAwait(false))
              .ToArray();
            request.User = dataProvider.GetCurrentUser();
            var response = await _navigationService
              .Navigate<global::Dratanor.ConnectionManager.Core.Dialogs.ViewModels
                .SecretAccessRequestDialogViewModel, global::Dratanor.ConnectionManager.Core.Dialogs.Interactions.UnlockSecretRequest,
                global::Dratanor.ConnectionManager.Core.Dialogs.Interactions.UnlockSecretResponse>(request)
              .ConfigureAwait(false);

            if (!response.Result)
            {
              throw new OperationCanceledException();
            }

            result = response.SecretData;
            // The entered details are written into the caller's BulkUnlockData object, so later
            // calls that share it see the same dates, comment and ticket fields.
            if (response.UnlockData != null)
            {
              unlockData.AccessRequestStartDate = response.UnlockData.AccessRequestStartDate;
              unlockData.AccessRequestExpirationDate = response.UnlockData.AccessRequestExpirationDate;
              unlockData.Comment = response.UnlockData.Comment;
              unlockData.TicketSystemId = response.UnlockData.TicketSystemId;
              unlockData.TicketNumber = response.UnlockData.TicketNumber;
            }
          }

          // Matches only a non-null result whose error is SecretAccessApprovalDenied, whether it
          // came from the bulk path or from the dialog.
          if (result is
            {
              AccessSecretError:
              global::Dratanor.ConnectionManager.SecretServer.Constants.AccessSecretError.SecretAccessApprovalDenied
            })
          {
            var accessRequests = await dataProvider.GetSecretAccessRequests(secret.Id).ConfigureAwait(false);

            // If any existing request for the secret is approved or pending, the denial is
            // reported as pending. If the list is empty or every request is closed, the denial
            // stands.
            if (accessRequests.Any(c =>
              c.IsApproved ||
                c.IsPending))
            {
              result.AccessSecretError =
                global::Dratanor.ConnectionManager.SecretServer.Constants.AccessSecretError.SecretAccessApprovalPending;
            }
          }

          return result;
        }
    }
}
