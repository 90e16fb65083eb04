/*
 * Opens a session window for a Secret Server session by choosing a view model type from the
 * session's secret type, loading it, and navigating to it with a request that carries the secret,
 * the session, its id and any bulk-open group. All four supported branches follow the same load,
 * navigate and assign steps.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Extensions;
using Dratanor.ConnectionManager.Common.Models;
// using Dratanor.ConnectionManager.Common.Settings; (no part holds it; a namespace of this name would hide another one or a type the file names)
using Dratanor.ConnectionManager.Core.Dialogs;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Services;
using Dratanor.ConnectionManager.Core.ViewModels.Sessions;
using Dratanor.ConnectionManager.SecretServer;
using Microsoft.Extensions.Logging;
using MvvmCross.Navigation.EventArguments;
using MvvmCross.ViewModels;
using A;
using FailedToConnectSessionException = Dratanor.ConnectionManager.Common.Exceptions.FailedToConnectSessionException;

namespace Dratanor.ConnectionManager.Core.Managers
{
	public partial class SessionManager : ISessionManager
	{
		/// <summary>
		/// Debug messages are written before and after opening, each with the Secret Server session
		/// id and the session id.
		/// </summary>
		public async Task<ISessionViewModel> OpenSession(ISecretSession session, SecretServerSecret secret)
		{
			_logger
				.LogDebug(EncryptedStrings.Get(15318), new object[2] { session.SecretServerSessionId, session.SessionId });
			ISessionViewModel sessionViewModel;
			// The branch is chosen from session.Secret.Type, not from the secret parameter; that
			// parameter only feeds the request and the bulk-open lookup.
			switch (session.Secret.Type) {
			case SecretType.Rdp:  {
				// The loader gets a fresh instance request with no bundles, and the result is cast
				// with as to the branch's concrete view model type.
				var rdpViewModel = _viewModelLoader.LoadViewModel(new MvxViewModelInstanceRequest(typeof(SecretServerRdpSessionViewModel)), null, null) as SecretServerRdpSessionViewModel;
				// The cast to Secret throws InvalidCastException when the secret is some other
				// SecretServerSecret; the group passed on is null when BulkOpenContext is null.
				var rdpBulkOpenContext = ((Secret)secret).BulkOpenContext;
				// Navigation is awaited with ConfigureAwait(false), so the code after the switch
				// may continue off the calling context.
				await _navigationService.Navigate(rdpViewModel, new CreateSecretServerRdpSessionRequest(secret, session, session.SessionId, (rdpBulkOpenContext == null) ? null : rdpBulkOpenContext.Group)).ConfigureAwait(continueOnCapturedContext: false);
				sessionViewModel = rdpViewModel;
				break;
			}

			case SecretType.Ssh:  {
				var sshViewModel = _viewModelLoader.LoadViewModel(new MvxViewModelInstanceRequest(typeof(SecretServerSshSessionViewModel)), null, null) as SecretServerSshSessionViewModel;
				var sshBulkOpenContext = ((Secret)secret).BulkOpenContext;
				await _navigationService.Navigate(sshViewModel, new CreateSecretServerSshSessionRequest(secret, session, session.SessionId, (sshBulkOpenContext == null) ? null : sshBulkOpenContext.Group)).ConfigureAwait(continueOnCapturedContext: false);
				sessionViewModel = sshViewModel;
				break;
			}

			case SecretType.Web:  {
				var webViewModel = _viewModelLoader.LoadViewModel(new MvxViewModelInstanceRequest(typeof(SecretServerWebSessionViewModel)), null, null) as SecretServerWebSessionViewModel;
				var webBulkOpenContext = ((Secret)secret).BulkOpenContext;
				await _navigationService.Navigate(webViewModel, new CreateSecretServerWebSessionRequest(secret, session, session.SessionId, (webBulkOpenContext == null) ? null : webBulkOpenContext.Group)).ConfigureAwait(continueOnCapturedContext: false);
				sessionViewModel = webViewModel;
				break;
			}

			case SecretType.ExternalApplication:  {
				var externalAppViewModel = _viewModelLoader.LoadViewModel(new MvxViewModelInstanceRequest(typeof(SecretServerExternalAppSessionViewModel)), null, null) as SecretServerExternalAppSessionViewModel;
				var externalAppBulkOpenContext = ((Secret)secret).BulkOpenContext;
				await _navigationService.Navigate(externalAppViewModel, new CreateSecretServerExternalAppSessionRequest(secret, session, session.SessionId, (externalAppBulkOpenContext == null) ? null : externalAppBulkOpenContext.Group)).ConfigureAwait(continueOnCapturedContext: false);
				sessionViewModel = externalAppViewModel;
				break;
			}

			// Any other secret type throws NotSupportedException before any view model is loaded
			// or shown.
			default:
				throw new NotSupportedException();
			}
			// ProxySiteId is set only after navigation has finished, so it is not yet set while
			// the view model handles the request.
			sessionViewModel.ProxySiteId = session.SiteId;
			_logger
				.LogDebug(EncryptedStrings.Get(15544), new object[2] { session.SecretServerSessionId, session.SessionId });
			return sessionViewModel;
		}
	}
}
