using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.SecretServer.Constants;
using Dratanor.ConnectionManager.SecretServer.Models;
using Dratanor.ConnectionManager.SecretServer.Models.SecretServer;

namespace Dratanor.ConnectionManager.Core.Managers
{
	public interface ISecretServerSecretManager
	{
		Task<SecretData> AccessSecret(SecretServerSecret secret);

		Task ChallengeMfaSecret(SecretServerSecret secret);

		Task<SecretData> UnlockSecret(SecretServerSecret secret, AccessSecretError accessSecretError);

#if CORE_DUPLICATE // no caller; the part that cancels an access request is written against another version
		Task<SecretData> CancelSecretAccessRequest(SecretServerSecret secret);
#endif

		Task<SecretServerSecret> AccessSecretWizard(SecretServerSecret secret, bool isHybrid = false);

		Task CheckinSecret(SecretServerSecret secret);

		Task<SecretCheckOutExtensionResponse> ExtendCheckoutSecret(SecretServerSecret secret);

		void StopWatchingCheckoutTimer();

#if CORE_DUPLICATE // no caller and no implementation
		Task<SecretData> RequestAccessWithBulkData(SecretServerSecret secret);
#endif

		Task<SecretData> UnlockSecretWithBulkData(SecretServerSecret secret, AccessSecretError accessSecretError, bool showInlineError = false);
	}
}
