using System;
using System.Security;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.ViewModels.SecretSelection;
using Dratanor.ConnectionManager.SecretServer;
using Dratanor.ConnectionManager.SecretServer.Models;

namespace Dratanor.ConnectionManager.Core.Dialogs.Interactions
{
	/// <summary>
	/// Contains data for requesting a secret unlock with OR without a checkout
	/// </summary>
	public class UnlockSecretRequest
	{
		/// <summary>
		/// All members start null or false. Because IsCheckoutRequired defaults to false, a
		/// checkout must be asked for by setting it.
		/// </summary>
		public UnlockSecretRequest() { }

		/// <summary>
		/// Secret being unlocked
		/// </summary>
		public SecretServerSecret Secret { get; set; }

		/// <summary>
		/// The provider
		/// </summary>
		public ISecretServerDataProvider DataProvider { get; set; }

		/// <summary>
		/// Not assigned here and may be null.
		/// </summary>
		public TicketSystem[] TicketSystems { get; set; }
		/// <summary>
		/// Optional user identifier. For accounts provider only.
		/// </summary>
		public SecretUser User { get; set; }

		/// <summary>
		/// Flags weather a checkout is required when unlocking a secret. If it is a secret that can NEVER be checkedout
		/// , make sure this is set to false. (IE MFA secrets)
		/// </summary>
		public bool IsCheckoutRequired { get; set; }
	}

	/// <summary>
	/// Contains the answer to the request of unlocking a secret
	/// </summary>
	public class UnlockSecretResponse : DialogResultResponse
	{
		/// <summary>
		/// All members start null. Password is a SecureString rather than a string so it can be
		/// cleared and disposed after use.
		/// </summary>
		public UnlockSecretResponse() { }

		/// <summary>
		/// The data of the secret
		/// </summary>
		public SecretData SecretData { get; set; }

		/// <summary>
		/// The password for the secret
		/// </summary>
		public SecureString Password { get; set; }

		/// <summary>
		/// The bulk unlock data.
		/// </summary>
		public BulkUnlockData UnlockData { get; set; }
	}
}
