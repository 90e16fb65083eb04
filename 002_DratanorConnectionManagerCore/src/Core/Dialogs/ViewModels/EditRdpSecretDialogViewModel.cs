using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;
using AutoMapper;
using MvvmCross.Navigation;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels
{
	/// <summary>
	/// Edits an RDP connection (EditRdpSecretDialogView); shaped as its SSH twin <see cref="EditSshSecretDialogViewModel"/>.
	/// </summary>
	public class EditRdpSecretDialogViewModel : CreateRdpSecretDialogViewModel
	{
		private RdpSecret currentSecret;

		public EditRdpSecretDialogViewModel(
			IMvxNavigationService navigationService,
			ILocalization localization,
			IValidation validation, IMapper mapper,
			IAppWaitStateManager appWaitStateManager,
			ILocalRepositoryContentManager localSecretManager, IAppSettings appSettings)
			: base(navigationService, localization, validation, mapper, appWaitStateManager, localSecretManager, appSettings)
		{
		}

		public override void Prepare(RdpSecretRequest request)
		{
			base.Prepare(request);
			currentSecret = mapper.Map<RdpSecret>(request.Secret);
			SetCredentials(currentSecret.Credentials);
		}

		protected override bool Edit => true;

		protected override bool HasChanges => !currentSecret.Equals(Secret) || !IsEqualCredentials(Secret.Credentials);
	}
}
