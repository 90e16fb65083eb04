/*
 * Handles three secret actions on the explorer's selected or given secret: an MFA challenge,
 * checking a secret back in, and opening a connection session. Each action runs its slow work
 * inside an AppWaitState created from appWaitStateManager and disposed by a using block.
 * Cancellation-style exceptions are swallowed silently, while other failures go to
 * errorProcessingManager and the log. ChallengeMfaSecretAction and Connect both call AccessSecret
 * to refresh a Secret Server secret, and Connect then reads the AccessSecretError and Launchers
 * state that the refresh produced.
 */
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Exceptions;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.Interactions;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.Services;
using Dratanor.ConnectionManager.Core.Utils;
using Dratanor.ConnectionManager.Core.Validations;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using Dratanor.ConnectionManager.LocalStorage.Entities;
using Dratanor.ConnectionManager.LocalStorage.Exceptions;
using Dratanor.ConnectionManager.SecretServer.Constants;
using Dratanor.ConnectionManager.SecretServer.Exceptions;
using FluentValidation;
using FluentValidation.Results;
using Microsoft.Extensions.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Dratanor.ConnectionManager.Core.ViewModels;

public abstract partial class ExplorerViewModelBase : TabViewModelWithoutRequestBase
{
    private async Task ChallengeMfaSecretAction()
    {
        // Only Secret Server secrets support an MFA challenge, so any other selection, or no
        // selection, ends the method without doing anything.
        var secretViewModel = selectedItem as SecretServerSecretViewModel;
        if (secretViewModel == null)
        {
            return;
        }

        try
        {
            await secretManager.ChallengeMfaSecret(secretViewModel.Secret as SecretServerSecret);

            // The wait state wraps only the AccessSecret refresh and not the challenge before it.
            using (var waitState = await AppWaitState.CreateWaitState(appWaitStateManager))
            {
                await AccessSecret(secretViewModel);
            }
        }
        catch (SecretServerFeatureNotSupportedException ex)
        {
            log.LogInformation("MFA feature is not supported by Secret Server: {Ex}",
                ex);
            // An MFA challenge the server cannot perform is an expected outcome rather than an
            // error, so it is logged at information level and the user gets a notification dialog.
            await navigationService.Navigate<NotifyDialogViewModel, NotificationRequest,
                NotificationResponse>(new NotificationRequest("adSite_error_title", null, null, null)
            {
                Message = "mfa_feature_unsupported_for_secret_server"
            });
        }
    }

    protected async Task CheckinSecretAction(bool wait)
    {
        var secretViewModel = selectedItem as SecretServerSecretViewModel;

        try
        {
            using (var waitState = await AppWaitState.CreateWaitState(appWaitStateManager))
            {
                // With wait true, the check-in is awaited here and resumes on the captured
                // context. With wait false, Task.Run moves it to the thread pool and its inner
                // await uses ConfigureAwait(false); the outer await still waits for it to finish.
                if (wait)
                {
                    await secretManager.CheckinSecret(secretViewModel.Secret as SecretServerSecret)
                        .ConfigureAwait(wait);
                }
                else
                {
                    await Task.Run(
                        async () =>
                        {
                            await secretManager.CheckinSecret(secretViewModel.Secret as SecretServerSecret)
                                .ConfigureAwait(wait);
                        });
                }
            }

            // After a successful check-in the selection is cleared and the command states are
            // recalculated. This step is skipped when an exception is thrown.
            SelectItemInteraction.Raise(null);
            UpdateCommands();
        }
        catch (OperationCanceledException)
        {
        }
        catch (ConnectionCanceledByUserException)
        {
        }
        catch (ConnectionUnpublishedException)
        {
        }
        catch (Exception ex)
        {
            await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
            log.LogError("Unhandled exception in CheckinSecretAction: {Ex}", ex);
        }
    }

    protected async Task Connect(SecretViewModel secretViewModel)
    {
        try
        {
            // A Secret Server secret whose last access failed, or that has a null or empty
            // launcher list, cannot be launched, so no session is attempted.
            if (secretViewModel is SecretServerSecretViewModel serverSecretViewModel &&
                (serverSecretViewModel.AccessSecretError != AccessSecretError.None ||
                 serverSecretViewModel.Launchers == null ||
                 serverSecretViewModel.Launchers.Count() == 0))
            {
                return;
            }

            using (var waitState = await AppWaitState.CreateWaitState(appWaitStateManager))
            {
                // ConfigureAwait(false) means the repository reload below may continue off the
                // original synchronization context.
                await sessionManager.CreateSession(secretViewModel.Secret).ConfigureAwait(false);
                // For a local secret, the stored copy is read again by Id, and both Secret and
                // Entity are replaced so the view model shows what the repository now holds. A
                // null result leaves the current objects in place.
                if (secretViewModel.Secret.IsLocal() && Repository != null)
                {
                    var localData = await Repository.Adapter
                        .GetSecret(((SecretRepositoryEntity)secretViewModel.Secret).Id);
                    if (localData != null)
                    {
                        secretViewModel.Secret = localData;
                        secretViewModel.Entity = localData;
                    }
                }
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (ConnectionCanceledByUserException)
        {
        }
        catch (ConnectionUnpublishedException)
        {
        }
        catch (EmptySlugException ex)
        {
            // The dialog text receives the secret's name and the slug name carried by the
            // exception as its two arguments.
            var request = new NotificationRequest(null, null, null, null)
            {
                Title = "emptyslug_dialog_title",
                Message = "emptyslug_dialog_message",
                Argument = secretViewModel.Name,
                AnotherArgument = ex.SlugName,
                ConfirmButtonName = "close_button"
            };
            await navigationService.Navigate<NotifyDialogViewModel, NotificationRequest>(request);
        }
        catch (Exception ex)
        {
            // For a Secret Server secret, the failure triggers a fresh AccessSecret. If the
            // refresh records an access error or finds no launchers, the method returns without
            // showing the original exception message.
            if (secretViewModel is SecretServerSecretViewModel serverSecretViewModel)
            {
                await AccessSecret(serverSecretViewModel);
                if (serverSecretViewModel.AccessSecretError != AccessSecretError.None ||
                    serverSecretViewModel.Launchers == null ||
                    serverSecretViewModel.Launchers.Count() == 0)
                {
                    return;
                }
            }

            await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
            log.LogError("Unhandled exception in Connect: {Ex}", ex);
        }
    }
}
