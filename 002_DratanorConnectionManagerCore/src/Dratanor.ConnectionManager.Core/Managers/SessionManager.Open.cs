using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.ViewModels.Sessions;
using MvvmCross.ViewModels;

namespace Dratanor.ConnectionManager.Core.Managers
{
    public partial class SessionManager
    {
        /// <summary>
        /// Opens a session for a secret (the explorer's Connect, recent and favourite connections): a recent secret as
        /// the secret it stands for, a Secret Server secret through its launcher session, a local RDP or SSH secret in its
        /// session view model, shown as the other parts show sessions (LoadViewModel, then Navigate with the request);
        /// the session is kept under a new id and the secret goes to the recent list.
        /// </summary>
        public async Task CreateSession(Secret secret)
        {
            if (secret is RecentSecret recentSecret)
            {
                await CreateSession(recentSecret, null).ConfigureAwait(false);
                return;
            }

            var sessionId = GenerateSecretSessionId();
            var group = secret.BulkOpenContext?.Group;
            ISessionViewModel session = secret switch
            {
                SecretServerSecret secretServerSecret => await CreateSession(sessionId, secretServerSecret).ConfigureAwait(false),
                RdpSecret rdpSecret => await ShowLocalSession<RdpSessionViewModel, CreateRdpSessionRequest>(new CreateRdpSessionRequest(rdpSecret, sessionId, group)).ConfigureAwait(false),
                SshSecret sshSecret => await ShowLocalSession<SshSessionViewModel, CreateSshSessionRequest>(new CreateSshSessionRequest(sshSecret, sessionId, group)).ConfigureAwait(false),
                _ => throw new NotSupportedException(),
            };
            await CreateRecentSecretPersistModelAddRecentSecret(sessionId, session, secret).ConfigureAwait(false);
        }

        private async Task<ISessionViewModel> ShowLocalSession<TViewModel, TRequest>(TRequest request)
            where TViewModel : class, ISessionViewModel, IMvxViewModel<TRequest>
        {
            var viewModel = _viewModelLoader.LoadViewModel(new MvxViewModelInstanceRequest(typeof(TViewModel)), null, null) as TViewModel;
            await _navigationService.Navigate(viewModel, request).ConfigureAwait(false);
            return viewModel;
        }

        /// <summary>
        /// Opens the sessions of several secrets (a folder, a selection, an SSH group), at most as many at a time as
        /// _bulkOpenSemaphore lets, all with one bulk context (group, launchers chosen once, cancellation).
        /// </summary>
        public async Task BulkOpenSessions(IEnumerable<Secret> secrets, BulkOpenContext bulkOpenContext = null)
        {
            var context = bulkOpenContext ?? new BulkOpenContext();
            var token = context.CancellationToken ?? CancellationToken.None;
            var opening = secrets.Select(async secret =>
            {
                await _bulkOpenSemaphore.WaitAsync(token).ConfigureAwait(false);
                try
                {
                    token.ThrowIfCancellationRequested();
                    secret.BulkOpenContext = context;
                    await CreateSession(secret).ConfigureAwait(false);
                }
                finally
                {
                    _bulkOpenSemaphore.Release();
                }
            }).ToList();
            await Task.WhenAll(opening).ConfigureAwait(false);
        }
    }
}
