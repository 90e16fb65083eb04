/*
 * Edits an existing Secret Server repository. Prepare starts directly at the parameters step and
 * exposes a mapped copy of the request's repository as SecretServerRepository. The copy also
 * supplies SelectAllTemplates and the Templates list. UpdateSecretTemplates writes the ids of
 * checked templates to the request's repository object itself, not to the copy. The remaining
 * dialog behaviour comes from the base class.
 */
using AutoMapper;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Interfaces.Notification;
using Dratanor.ConnectionManager.Common.Interfaces.Security;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Models.Security;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.SecretServer;
using Microsoft.Extensions.Logging;
using MvvmCross.Navigation;
using System;
using System.Linq;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels
{
    public class EditSecretServerDialogViewModel : ModifySecretServerDialogViewModel<SecretServerDialogRequest>
    {
        /// <summary>
        /// The repository instance taken from the request, kept separate from the editable copy.
        /// </summary>
        SecretServerRepository currentSecretServerRepository;
        public EditSecretServerDialogViewModel(IMvxNavigationService navigationService,
                                               ILocalization localization,
                                               IValidation validation,
                                               IMapper mapper,
                                               ISecretServerConnectionManager connectionManager,
                                               IAppSettings appSettings,
                                               Func<ISecretServerDataProvider> dataProvider,
                                               IAppWaitStateManager appWaitStateManager,
                                               ILoggerFactory logProvider,
                                               ITlsValidatonManager tlsValidatonManager,
                                               IBrowserManager browserManager) : base(navigationService,
                                localization,
                                validation,
                                mapper,
                                connectionManager,
                                appSettings,
                                dataProvider,
                                appWaitStateManager,
                                logProvider.CreateLogger<EditSecretServerDialogViewModel>(),
                                 tlsValidatonManager,
                                browserManager)
        {
        }

        public override void Prepare(SecretServerDialogRequest request)
        {
            base.Prepare(request);
            // An edit has no creation steps to walk through, so it opens on parameter entry.
            CurrentStep = VaultCreatingSteps.ParametersCreation;
            currentSecretServerRepository = request.Repository;

            // Edits in the dialog go to this mapped copy, not to the request's object.
            SecretServerRepository = mapper.Map<SecretServerRepository>(currentSecretServerRepository);

            SelectAllTemplates = SecretServerRepository.LoadAllTemplates;
        }

        /// <summary>
        /// The preset template ids come from the copy, which starts with the same values as the
        /// original.
        /// </summary>
        protected override string[] Templates => SecretServerRepository.SecretTempletes;

        public override void UpdateSecretTemplates()
        {
            // If SecretTemplates is null, the null-conditional chain stores null. Otherwise only
            // checked entries contribute their Id; for example, checked ids 3 and 7 give [3, 7],
            // and nothing checked gives an empty array.
            currentSecretServerRepository.SecretTempletes = SecretTemplates?.Where(t => t.IsChecked)?.Select(t => t.Id)?.ToArray();
        }
    }
}
