/*
 * Drives the dialog for creating a Secret Server connection on top of the shared modify-dialog
 * base. Prepare lets the base handle the request first, then sets up a fresh repository with local
 * authentication, turns on selection of every template, and opens the wizard at the credentials
 * step. The base class reads the fixed template list through the Templates override.
 */
using System;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;
using MvvmCross.Navigation;
using AutoMapper;
using Dratanor.ConnectionManager.SecretServer;
using Dratanor.ConnectionManager.Common.Interfaces.Security;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Microsoft.Extensions.Logging;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels
{
	public class CreateSecretServerDialogViewModel : ModifySecretServerDialogViewModel<CreateSecretServerRequest>
	{
        public CreateSecretServerDialogViewModel(IMvxNavigationService navigationService, ILocalization localization, IValidation validation, IMapper mapper, ISecretServerConnectionManager connectionManager, IAppSettings appSettings, Func<ISecretServerDataProvider> dataProvider, IAppWaitStateManager appWaitStateManager, ILoggerFactory logProvider, ITlsValidatonManager tlsValidatonManager, IBrowserManager browserManager)
            : base(navigationService, localization, validation, mapper, connectionManager, appSettings, dataProvider, appWaitStateManager, logProvider.CreateLogger<CreateSecretServerDialogViewModel>(), tlsValidatonManager, browserManager)
		{
        }

        /// <summary>
        /// Template identifiers offered by this dialog, returned as is through the Templates
        /// override.
        /// </summary>
        readonly static string[] preDefinedTemplates = { "6001", "6003", "6007", "6010", "6016", "6029" };

		public override void Prepare(CreateSecretServerRequest request)
		{
            base.Prepare(request);
            // Replaces any repository the base may have set, so a new connection always starts
            // with local authentication.
            SecretServerRepository = new SecretServerRepository
            {
                AuthType = SecretServerAuthType.Local
            };
            SelectAllTemplates = true;
            // The wizard begins at credentials, so earlier steps in VaultCreatingSteps are skipped
            // for creation.
            CurrentStep = VaultCreatingSteps.Credentials;
        }

        protected override string[] Templates => preDefinedTemplates;
    }
}
