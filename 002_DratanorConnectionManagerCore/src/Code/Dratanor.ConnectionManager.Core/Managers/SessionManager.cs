/*
 * Tracks open connection sessions, each a session view model keyed by its session id in one shared
 * concurrent dictionary. CreateSession builds an RDP or SSH view model from a secret and registers
 * it. CloseSession and CloseSessions take entries out of that dictionary and then hand each
 * removed view model to the secret handler service to close. Close failures are reported to the
 * user and logged rather than thrown.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.ViewModels;
using MvvmCross.Navigation;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Services;
using Dratanor.ConnectionManager.Core.Services.SecretServer;
using Dratanor.ConnectionManager.Core.ViewModels.Sessions;
using Dratanor.ConnectionManager.Log;
using Dratanor.ConnectionManager.Common.Services.SecretServer;
using Dratanor.ConnectionManager.Common.Models.Exceptions;
using Dratanor.ConnectionManager.Common.Services;
using Dratanor.ConnectionManager.SecretServer;
using Dratanor.ConnectionManager.SecretServer.Exceptions;
using Dratanor.ConnectionManager.SecretServer.UserManagement;
using Dratanor.ConnectionManager.Core.Utils;
using Dratanor.ConnectionManager.Common.Repositories;
using Dratanor.ConnectionManager.Common;
using Microsoft.Extensions.Logging;

namespace Dratanor.ConnectionManager.Core.Managers
{
    public partial class SessionManager : ISessionManager
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IViewsService _viewsService;
        private readonly ILogger<SessionManager> _logger;
        /// <summary>
        /// Concurrent so that creating and closing sessions from different callers can share it
        /// without outside locking.
        /// </summary>
        private readonly ConcurrentDictionary<string, ISessionViewModel> _sessions;
        private readonly ISecretHandlerService _secretHandlerService;

        public SessionManager(IMvxNavigationService navigationService, IViewsService viewsService, ILogger<SessionManager> logger, ISecretHandlerService secretHandlerService)
        {
            _navigationService = navigationService ?? throw new ArgumentNullException(nameof(navigationService));
            _viewsService = viewsService ?? throw new ArgumentNullException(nameof(viewsService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _sessions = new ConcurrentDictionary<string, ISessionViewModel>();
            _secretHandlerService = secretHandlerService ?? throw new ArgumentNullException(nameof(secretHandlerService));
        }

        /// <summary>
        /// Any failure from the secret handler is caught, shown to the user and logged, and not
        /// rethrown, so a batch close goes on with the remaining sessions.
        /// </summary>
        private async Task CloseSession(ISecretSession secretSession)
        {
            try
            {
                await _secretHandlerService.CloseSession(secretSession).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                await _viewsService.ShowErrorMessageToUser(exception.Message);
                _logger.LogError(Resources.Strings.SessionManager_ErrorClosingSecretSession, exception);
            }
        }

        /// <summary>
        /// A null repository id targets every open session; otherwise only sessions whose secret
        /// has that SecretRepositoryId are considered, so "A" skips a session from repository "B".
        /// </summary>
        public async Task CloseSessions(string secretRepositoryId = null)
        {
            // Returns before the wait state is created when nothing is open.
            if (_sessions.IsEmpty)
            {
                return;
            }

            using var wait = await AppWaitState.CreateWaitState(Resources.Strings.ClosingOpenSecrets);
            // ToList takes a snapshot of the values, so removing entries inside the loop works
            // over a fixed set.
            foreach (var sessionViewModel in _sessions.Values.ToList())
            {
                if (secretRepositoryId != null &&
                    sessionViewModel.Secret.SecretRepositoryId != secretRepositoryId)
                {
                    continue;
                }

                // The entry is removed before it is closed. A concurrent caller that already
                // removed the same id gets false here and skips it, so each removal leads to one
                // close. Sessions that do not need closing stay tracked.
                if (sessionViewModel.NeedSessionToClose() && _sessions.TryRemove(sessionViewModel.SessionId, out _))
                {
                    await CloseSession(sessionViewModel);
                }
            }
        }

        /// <summary>
        /// An unknown or already removed id does nothing.
        /// </summary>
        public async Task CloseSession(string sessionId)
        {
            if (_sessions.TryRemove(sessionId, out var sessionViewModel))
            {
                await CloseSession(sessionViewModel);
            }
        }

        public async Task<ISessionViewModel> CreateSession(Secret secret, string sessionId)
        {
            // Secret types other than RDP and SSH throw NotSupportedException before anything is
            // stored.
            var viewModel = secret.Type switch
            {
                SecretType.RDP => await CreateRdpSession(secret, sessionId),
                SecretType.SSH => await CreateSshSession(secret, sessionId),
                _ => throw new NotSupportedException(),
            };
            // TryAdd keeps any existing entry with the same id; in that case the new view model is
            // still returned but is not tracked for closing.
            _sessions.TryAdd(sessionId, viewModel);
            return viewModel;
        }
    }
}
