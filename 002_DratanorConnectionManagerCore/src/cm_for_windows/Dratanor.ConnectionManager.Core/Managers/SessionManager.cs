/*
 * Starts a session for a secret by showing a loading view, opening the keystroke menu, and then
 * either reopening a recent session or opening a new one. Known "not found" and launcher failures
 * are shown to the user as dialogs and then turned into OperationCanceledException. Any exception,
 * including those cancellations, closes the loading view before it is rethrown.
 */
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.ViewModels.Sessions;
using Dratanor.ConnectionManager.SecretServer.Exceptions;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Dratanor.ConnectionManager.Core.Managers;

public partial class SessionManager : ISessionManager
{
    public async Task StartSecretSession(Secret secret)
    {
        // Declared outside both try blocks so the outer catch can still close the loading view
        // when a later step fails.
        StartSessionViewModel? loadingViewModel = null;

        try
        {
            try
            {
                var wasViewOpened = false;
                var password = GetSessionPassword();
                var viewModelRequest = new MvxViewModelInstanceRequest(typeof(StartSessionViewModel));
                // The as cast yields null if the loader returns a different type, which is why
                // every later Close call checks for null.
                loadingViewModel = _viewModelLoader.LoadViewModel(viewModelRequest, null, null) as StartSessionViewModel;

                await _navigationService.Navigate(loadingViewModel, new StartSessionRequest(secret, password, secret?.BulkOpenContext?.Group)).ConfigureAwait(false);

                await OpenKeyStrokeMenu(secret);

                // Recent secrets are reopened through the existing-session path, and all other
                // types go through the new-session path; both report whether a view was opened.
                if (secret.Type == Common.Constants.SecretType.RecentSecret)
                {
                    wasViewOpened = await OpenExistingSecretSession(secret as RecentSecret, password).ConfigureAwait(false);
                }
                else
                {
                    wasViewOpened = await OpenNewSecretSession(secret, password).ConfigureAwait(false);
                }

                // The loading view is closed when nothing opened, or when a view opened and the
                // session tool is active for this password; in any other case it is left open.
                if (!wasViewOpened && loadingViewModel != null)
                {
                    await _navigationService.Close(loadingViewModel);
                }
                else if(wasViewOpened && loadingViewModel != null && IsSessionToolActive(password))
                {
                    await _navigationService.Close(loadingViewModel);
                }
            }
            catch (LocalStorage.Exceptions.EntityNotFoundException)
            {
                await _navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(new NotificationRequest(
                    Globalization.Texts.CouldNotFindSecret,
                    null,
                    null,
                    null,
                    Globalization.Texts.Ok)).ConfigureAwait(false);

                // Signals cancellation to the caller after the user has been told, and the outer
                // catch still closes the loading view.
                throw new OperationCanceledException();
            }
            catch (SecretServerEntityNotFoundException)
            {
                await _navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(new NotificationRequest(
                    Globalization.Texts.FailedToFindSecretInTheVaultAreYouSureTheSecretHasNotBeenDeleted,
                    null,
                    null,
                    null,
                    Globalization.Texts.Ok)).ConfigureAwait(false);

                throw new OperationCanceledException();
            }
            catch (LauncherException ex)
            {
                // Copies the launcher error's title, message, details and link onto the dialog
                // request.
                var request = new ErrorSmartDialogRequest
                {
                    Title = ex.Title,
                    Message = ex.Message,
                    Details = ex.Details,
                    Link = ex.Link,
                    LinkText = ex.LinkText,
                };

                await _navigationService.Navigate<ErrorSmartDialogViewModel, ErrorSmartDialogRequest>(
                    request).ConfigureAwait(false);

                throw new OperationCanceledException();
            }
        }
        catch (Exception)
        {
            if (loadingViewModel != null)
            {
                await _navigationService.Close(loadingViewModel);
            }

            // A bare throw rethrows the same exception with its original stack trace intact.
            throw;
        }
    }
}
