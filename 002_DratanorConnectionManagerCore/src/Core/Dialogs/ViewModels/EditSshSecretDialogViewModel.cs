/*
 * Reuses the SSH secret dialog for editing an existing secret. Prepare keeps a separate copy of
 * the incoming secret and loads its credentials into the form. Save is then enabled only when the
 * form differs from that copy.
 */
using System;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Validation.Rules;
using Dratanor.ConnectionManager.Core.Managers;
using AutoMapper;
using MvvmCross.Navigation;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels
{
	public class EditSshSecretDialogViewModel : CreateSshSecretDialogViewModel
	{
		private SshSecret currentSecret;

		public EditSshSecretDialogViewModel(
			IMvxNavigationService navigationService,
			ILocalization localization,
			IValidation validation, IMapper mapper,
			Func<IPassphraseFitsPrivateKeyFile> passphraseFitsPrivateKeyFile,
			IAppWaitStateManager appWaitStateManager,
			ILocalRepositoryContentManager localSecretManager, IAppSettings appSettings)
			: base(navigationService, localization, validation, mapper, passphraseFitsPrivateKeyFile, appWaitStateManager, localSecretManager, appSettings)
		{
		}

		public override void Prepare(SshSecretRequest request)
		{
			base.Prepare(request);
			// A separate copy is kept because UpdateCommands keeps writing form values into
			// Secret, so comparing against Secret itself would never show a change.
			currentSecret = mapper.Map<SshSecret>(request.Secret);
			SetCredentials(currentSecret.Credentials);
		}

		protected override bool Edit => true;

		/// <summary>
		/// A change is reported when the secret differs from the copy under SshSecret's Equals, or
		/// when the entered credentials differ from the stored ones.
		/// </summary>
		protected override bool HasChanges => !currentSecret.Equals(Secret) || !IsEqualCredentials(Secret.Credentials);
    }
}
