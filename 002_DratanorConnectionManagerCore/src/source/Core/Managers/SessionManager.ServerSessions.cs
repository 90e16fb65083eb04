/*
 * Closes open sessions and gates how a server session may start. The session table `_sessions` is
 * shared by all three closing paths. Each path takes a session out of the table with `TryRemove`
 * before calling `CloseSessionAsync`, so a session is only closed by the caller that removed it.
 * The bulk close walks a list of secrets, counts the ones it could not match to an open session,
 * and then reports the totals in a notification dialog. If it is cancelled, it closes whatever
 * sessions remain in the context's group.
 */
using Dratanor.ConnectionManager.Common.Configuration;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Diagnostics;
using Dratanor.ConnectionManager.Common.Exceptions;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Utilities;
using Dratanor.ConnectionManager.Core.Constants;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Localization.Service;
using Dratanor.ConnectionManager.Core.ModelMappings;
using Dratanor.ConnectionManager.Core.Models;
using Dratanor.ConnectionManager.Core.Services;
using Dratanor.ConnectionManager.Core.Utils;
// using Dratanor.ConnectionManager.Core.ViewModels.Common; (no part holds it; a namespace of this name would hide another one the file names)
using Dratanor.ConnectionManager.Core.ViewModels.Sessions;
using Dratanor.ConnectionManager.SecretServer;
using Dratanor.ConnectionManager.SecretServer.Enums;
using Dratanor.ConnectionManager.SecretServer.Exceptions;
using Dratanor.ConnectionManager.SecretServer.Models;
using Dratanor.ConnectionManager.SshShell;
using Dratanor.ConnectionManager.WebPasswords.Common;
using MvvmCross.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;


namespace Dratanor.ConnectionManager.Core.Managers
{
    public partial class SessionManager: ISessionManager
    {
        public async Task StartServerSessionAsync(Secret secret)
        {
            // Protocol-handler launcher secrets turn on the external launcher configuration. Every
            // other secret needs the elevation configuration to be unlocked already, or the call
            // throws.
            if (secret is ProtocolHandlerLauncherSecret)
            {
                await PrivilegeElevationHelper.ActivateExternalLauncherConfiguration();
            }
            else if (!PrivilegeElevationHelper.IsConfigurationUnlocked)
            {
                throw new InvalidOperationException("PrivilegeElevationService is installed but not activated.");
            }
        }
        public async Task CloseAllAsync()
        {
            // Wait for any running session creation to complete
            using (var appState = await AppWaitState.CreateWaitState(AppState.SessionOpenInProgress))
            {
                // Close all active sessions
                var sessions = _sessions.Values.ToList();
                // The loop works over a snapshot taken by `ToList`, so it can remove entries from
                // `_sessions` while it iterates.
                foreach (var session in sessions)
                {
                    // Removal comes first, so that a session another caller has already taken out
                    // of the table is not closed twice.
                    if (_sessions.TryRemove(session.SessionId, out _))
                    {
                        // Close the session
                        await CloseSessionAsync(session);
                    }
                }
            }
        }

        public async Task CloseAllBulkSessionsAsync(IEnumerable<Secret> secrets, BulkOpenContext? bulkOpenContext = null)
        {
            // The secrets are copied into a list once, so the count and the loop see the same
            // items even if the source is a lazy sequence.
            var sessionList = secrets.Select(secret => secret).ToList();
            var closedCount = 0;
            var errorCount = 0;
            var failedCount = 0;
            var skippedCount = 0;
            var activeCount = 0;
            var pendingCount = sessionList.Count;

            var context = bulkOpenContext ?? new BulkOpenContext();
            // Without a caller token, a token from a new source is used, and nothing here ever
            // cancels that source.
            var token = context.CancellationToken ?? new CancellationTokenSource().Token;

            bool icancel = false;
            try
            {
                await Task.Run(async () =>
                {
                    foreach (var secret in sessionList)
                    {
                        // Cancellation is checked before each secret, so sessions already closed
                        // stay closed when the loop stops partway.
                        token.ThrowIfCancellationRequested();
                        // Sessions are matched by the secret's `Id`, and only the first matching
                        // session is closed for each secret.
                        var session = _sessions.Values.FirstOrDefault(s => s.Secret?.Id == secret.Id);
                        if (session != null && _sessions.TryRemove(session.SessionId, out _))
                        {
                            await CloseSessionAsync(session).ConfigureAwait(false);
                        }
                        else
                        {
                            // A secret counts as skipped when no session is open for it, or when
                            // another caller removed that session first.
                            skippedCount++;
                        }
                        pendingCount--;
                    }
                    while (pendingCount != 0)
                    {
                        await Task.Delay(100).ConfigureAwait(false);
                    }
                    token.ThrowIfCancellationRequested();
                });

                // The closed count is the total minus the other counters. For example, with 5
                // secrets of which 2 have no open session, `skippedCount` is 2 and `closedCount`
                // is 3.
                closedCount = sessionList.Count - failedCount - skippedCount - errorCount - activeCount;

                var message = string.Format(_localizationManager.GetErrorMessageText(LText.SessionClosed),
                 sessionList.Count, closedCount, errorCount, failedCount, skippedCount, activeCount);

                var request = new NotificationRequest(LText.SessionClosedMessageDescription, message, LocalizationKeys.Label_Ok, null,
                    LocalizationKeys.Label_Cancel, null, null, NotifyDialogIcon.None, null, null);
                // The tag carries the group id, so the dialog can be tied to the group being
                // closed.
                request.Tag = context.Group?.Id;

                var res = await _navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(request).ConfigureAwait(false);
            }
            catch (OperationCanceledException oce)
            {
                // The flag defers cleanup until after the try block, where the group's remaining
                // sessions are handled.
                icancel = true;
            }
            catch (Exception ex) 
            { }
            if(icancel==true && bulkOpenContext.Group !=null)
            {
                // Stop pending tasks.
                List<ISessionViewModel> GRoupSession=new List<ISessionViewModel>();
                // When cancelled, sessions of the same group that are still open are first
                // collected, and only then closed. This keeps the removal pass separate from the
                // awaited closing calls.
                foreach (var value in _sessions.Values.ToList())
                {
                    if (value.Group?.Id == bulkOpenContext.Group.Id)
                    {
                        if (_sessions.TryRemove(value.SessionId, out _))
                        {
                            GRoupSession.Add(value);
                        }
                    }
                }
                foreach (var session in GRoupSession)
                {
                    await CloseSessionAsync(session).ConfigureAwait(false);
                }
            }
        }

        public async Task CloseSecretSessionAsync(ISecretSession secretSession)
        {
            if (secretSession == null)
                throw new ArgumentNullException(nameof(secretSession));

            // The log values use null-conditional access, so a missing secret or proxy session is
            // logged as null instead of throwing.
            Logger.Info("Closing secret session", new
            {
                SecretId = secretSession.Secret?.SecretId,
                SecretName = secretSession.Secret?.Name,
                ProxySessionId = secretSession.SecretProxySession?.SessionId
            });
            // Disposing the secret session is what performs the close.
            await secretSession.DisposeAsync();
        }
    }
}
