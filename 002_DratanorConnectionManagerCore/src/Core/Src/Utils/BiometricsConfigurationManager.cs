/*
 * Chooses the application's first working mode and reloads repositories behind a wait indicator.
 * Unless policy disables the local vault, a dialog supplies the mode and data folder; otherwise
 * standalone mode and the already configured folder are used. Standalone mode first creates
 * unencrypted storage in that folder, then switches modes after a delay.
 */
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.Messages;
using Dratanor.ConnectionManager.LocalStorage.Models;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.SecretServer.Messages;
using Microsoft.Extensions.Logging;
using MvvmCross.Navigation;
using Dratanor.ConnectionManager.Common.Extensions.Logging;
using Dratanor.ConnectionManager.Core.ViewModels.Menu;
using Dratanor.ConnectionManager.Core.ViewModels.Shared;
using Encryption = Dratanor.ConnectionManager.LocalStorage.Utils.Encryption;
using Dratanor.ConnectionManager.Common.Helpers.Api;

namespace Dratanor.ConnectionManager.Core.Utils;

internal partial class BiometricsConfigurationManager : IConfigurationManager
{
    public async Task OpenDefaultApplicationMode(bool offlineMode)
    {
        var applicationMode = ApplicationMode.Standalone;

        if (!_policyManager.CheckDisableLocalVault())
        {
            var mode = await _navigationService.Navigate<SelectApplicationModeDialogViewModel, bool, SelectApplicationModeResponse>(true);

            // A false dialog result returns before any folder or configuration change.
            if (!mode.Result)
                return;

            _configManager.AppDataFolder = mode.DataFolder!;
            applicationMode = mode.ApplicationMode;
        }

        // Created for both modes; an existing folder is left as is.
        var appConfigurationDirectory = Directory.CreateDirectory(_configManager.AppDataFolder);

        switch (applicationMode)
        {
            case ApplicationMode.Standalone:
                await _encryption.CreateUnencrypted(_configManager.AppDataFolder).ConfigureAwait(false);
                _configManager.ApplicationMode = ApplicationMode.Standalone;
                // Runs about one second later; the method returns without awaiting the switch.
                Task.Delay(1000).ContinueWith(_ => { SwitchToStandaloneAppMode(); });
                break;
            case ApplicationMode.Interactive:
                await ConnectToSecretServer(true, offlineMode);
                break;
        }
    }

    async Task ReloadRepositoriesInWaitState()
    {
        // The wait indicator stays up until the token is disposed after the reload.
        using (var lockToken = await AppWaitState.CreateWaitState(_waitStateText).ConfigureAwait(false))
        {
            await ReloadRepositories(true);
        }
    }
}
