/*
 * Prepares the Secret Server connect dialog from a SecretServerDialogRequest and, when the stored
 * settings allow it, starts connecting without user input. The constructor passes the connection
 * manager and a logger typed for this class to the generic base, which holds the shared connect
 * logic. Prepare copies the request's MFA secret, repository and connection into base state,
 * refreshes every binding, then decides whether to call ConnectAction.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.SecretServer;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;
using Dratanor.ConnectionManager.LocalStorage;
using Dratanor.ConnectionManager.Core.Validation.Rules;
using Dratanor.ConnectionManager.Common.Helpers;
using MvvmCross.Plugin.Messenger;
using Dratanor.ConnectionManager.Core.Messages;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels
{
    public class ConnectSecretServerDialogViewModel : ConnectSecretServerDialogViewModel<SecretServerDialogRequest>
    {
        private readonly ISecretServerConnectionManager connectionManager;

        public ConnectSecretServerDialogViewModel(
            IMvxNavigationService navigationService,
            ILocalization localization,
            IValidation validation,
            ISecretServerConnectionManager connectionManager,
            IAppWaitStateManager appWaitStateManager,
            ILoggerFactory logProvider,
            IAppSettings appSettings,
            IBrowserManager browserManager)
            : base(navigationService, localization, validation, connectionManager, appWaitStateManager, logProvider.CreateLogger<ConnectSecretServerDialogViewModel>(), appSettings, browserManager)
        {
            this.connectionManager = connectionManager;
        }

        public string Title { get; set; }

        public override void Prepare(SecretServerDialogRequest request)
        {
            base.Prepare(request);
            MfaSecret = request.MfaSecret;
            // A non-null MFA secret selects the MFA header text, and a null one selects the plain
            // header.
            if (MfaSecret is null)
            {
                Title = TextSource.GetText("TextBlock_Header");
            }
            else
            {
                Title = TextSource.GetText("TextBlock_Header_MFA");
            }
            SecretServerRepository = request.Repository;
            localConnection = request.Connection;
            // Raised before the auto-connect check so bindings pick up the newly assigned request
            // values before ConnectAction may run.
            RaiseAllPropertiesChanged();

            // Because && binds tighter than ||, this reads as (credential check && Local auth) ||
            // Windows auth. Windows auth therefore always connects here. Local auth connects only
            // when Fido2 or ADPush is set together with StoreCredentials, or when there is no
            // second factor and both username and password are non-blank. For example, Local auth
            // with TwoFactorAuthType None and both fields filled connects at once.
            if (((TwoFactorAuthType == SecretServerTwoFactorAuthType.Fido2 || TwoFactorAuthType == SecretServerTwoFactorAuthType.ADPush) && StoreCredentials ||
                ((TwoFactorAuthType == SecretServerTwoFactorAuthType.None && !string.IsNullOrWhiteSpace(Password) && !string.IsNullOrWhiteSpace(Username)))) &&
                AuthType == SecretServerAuthType.Local || AuthType == SecretServerAuthType.Windows)
            {
                ConnectAction();
            }
        }
    }
}
