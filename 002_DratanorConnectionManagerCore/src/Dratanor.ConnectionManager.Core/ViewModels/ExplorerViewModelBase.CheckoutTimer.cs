/*
 * Reacts to checkout timer messages about the selected secret and reloads explorer content behind
 * an app wait state. Timer updates replace the session connect options with the secret's new data,
 * a denial triggers secret access again, and both assignments run on the main thread.
 */
using System;
using Dratanor.ConnectionManager.Common;
using Dratanor.ConnectionManager.Core.Utils;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using Dratanor.ConnectionManager.ExternalStorage.APIConnectors;
using Dratanor.ConnectionManager.ExternalStorage.Models.SecretServerBindings;
using Dratanor.ConnectionManager.SecretServer.Messages;
using MvvmCross.Plugin.Messenger;

namespace Dratanor.ConnectionManager.Core.ViewModels
{
    public abstract partial class ExplorerViewModelBase : TabViewModelWithoutRequestBase
    {
        private async void UpdateContent()
        {
            // A call made while a reload is running returns at once, and isLoading is cleared only
            // after the wait state is disposed.
            if (isLoading) return;
            isLoading = true;
            using (var waitState = await AppWaitState.CreateWaitState(appWaitStateManager))
            {
                await UpdateContent(false);
            }
            isLoading = false;
        }

        private async void OnCheckoutTimerMessage(SecretServerSecretCheckoutTimerMessage message)
        {
            var secret = SelectedItem as SecretServerSecretViewModel;
            if (secret is not null)
            {
                if (secret.Id == message.SecretId)
                {
                    // On denial, watching stops before AccessSecret runs, then the connect options
                    // are reset so no old secret data remains.
                    if (message.SecretAccessDenied)
                    {
                        secretManager.StopWatchingCheckoutTimer();
                        await AccessSecret(secret);
                        InvokeOnMainThread(() =>
                        {
                            SessionConnectOptionsAndSecretId = new SessionConnectOptionsAndSecretId();
                        });
                        return;
                    }

                    var secretData = message.SecretData;
                    InvokeOnMainThread(() =>
                    {
                        SessionConnectOptionsAndSecretId = new SessionConnectOptionsAndSecretId { SecretData = secretData };
                    });
                }
                else
                {
                    // A message for a secret other than the selected one stops the watch; if no
                    // secret is selected, the message is ignored.
                    secretManager.StopWatchingCheckoutTimer();
                }
            }
        }
    }
}
