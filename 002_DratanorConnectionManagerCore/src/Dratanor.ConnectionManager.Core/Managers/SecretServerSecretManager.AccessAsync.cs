/*
 * Both methods prepare an UnlockSecretRequest the same way: they open a DryIoc scope on the
 * container, resolve a data provider, connect it to the repository, and load ticket systems and
 * the current user. They then show a dialog through dialogMan and act on the SecretData it
 * returns. A declined dialog raises OperationCanceledException. When the result is NoError, both
 * copy the launchers and computer name onto the secret.
 */
using DryIoc;

using MvvmCross.Navigation;

using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.SecretServer;
using Dratanor.ConnectionManager.SecretServer.Constants;
using Dratanor.ConnectionManager.SecretServer.Models;

using System;
using System.Linq;
using System.Threading.Tasks;

#pragma warning disable CA1849 // Call async methods when in an async method

namespace Dratanor.ConnectionManager.Core.Managers;

partial class SecretServerSecretManager : ISecretServerSecretManager
{
	public async Task<SecretData> UnlockSecretAsync(SecretServerSecret secret, SecretRepository secretRepository)
	{
		using IResolverContext scope = DryIoc.ResolverContext.OpenScope(container)!;

		SecretData secretData;

		UnlockSecretRequest request = new UnlockSecretRequest
		{
			DataProvider = scope.Resolve<ISecretServerDataProvider>(IfUnresolved.Throw),
			Secret = secret
		};

		// The provider must be connected before ticket systems or the current user are read from
		// it.
		await request.DataProvider.Connect(secretRepository).ConfigureAwait(false);

		request.TicketSystems = (await request.DataProvider.GetTicketSystems().ConfigureAwait(false)).ToArray();

		request.User = request.DataProvider.GetCurrentUser();

		// The dialog receives the fully prepared request and returns whether the user went ahead,
		// along with the server's SecretData.
		UnlockSecretResponse response = await dialogMan.Navigate<SecretAccessRequestDialogViewModel, UnlockSecretRequest, UnlockSecretResponse>(request).ConfigureAwait(false);

		if (!response.Result)
		{
			throw new OperationCanceledException();
		}

		secretData = response.SecretData!;

		if (secretData.AccessSecretError == AccessSecretError.RequestRequired)
		{
			/*
			 *	there may be an existing access secret request
			 *	so let's see if there is one and if it is still valid
			 */

			var secretAccessRequests = await request.DataProvider.GetSecretAccessRequests(secret.Id).ConfigureAwait(false);

			// This only relabels the error so no duplicate request is sent; any non-pending
			// requests are ignored.
			if (secretAccessRequests.FirstOrDefault(e => e.Status == AccessSecretRequestStatus.Pending) is not null)
			{
				/*
				 *	another secret access request is already pending and we should not send another request
				 */
				secretData.AccessSecretError = AccessSecretError.RequestPending;
			}
		}
		else if (secretData.AccessSecretError == AccessSecretError.NoError)
		{
			secret.Launchers   = secretData.Launchers!;
			secret.ComputerName = GetComputerName(secretData);
		}

		return secretData;
	}

	public async Task<SecretData> AccessSecretAsync(SecretServerSecret secret, SecretRepository secretRepository, bool isCheckoutRequired)
	{
		using IResolverContext scope = DryIoc.ResolverContext.OpenScope(container)!;

		UnlockSecretRequest request = new UnlockSecretRequest
		{
			DataProvider = scope.Resolve<ISecretServerDataProvider>(IfUnresolved.Throw),
			Secret = secret,
			IsCheckoutRequired = isCheckoutRequired
		};

		await request.DataProvider.Connect(secretRepository).ConfigureAwait(false);

		request.TicketSystems = (await request.DataProvider.GetTicketSystems().ConfigureAwait(false)).ToArray();

		request.User = request.DataProvider.GetCurrentUser();

		// The comment dialog receives IsCheckoutRequired in the request, unlike the unlock flow
		// above.
		var response = await dialogMan.Navigate<SecretCommentRequiredDialogViewModel, UnlockSecretRequest, UnlockSecretResponse>(request).ConfigureAwait(false);

		if (!response.Result)
		{
			throw new OperationCanceledException();
		}

		SecretData secretData = response.SecretData!;

		// Any other error value is passed back unchanged, leaving the secret untouched.
		if (secretData.AccessSecretError == AccessSecretError.NoError)
		{
			secret.Launchers    = secretData.Launchers!;
			secret.ComputerName = GetComputerName(secretData);

			// The clipboard copy and last-access update happen only here, not in
			// UnlockSecretAsync.
			AutoCopyFieldToClipboard();
			UpdateLastAccessed(secret, secretData);
		}

		return secretData;
	}
}
