/*
 * Closes secret-session tabs when a repository is locked or deleted or local storage is unloaded,
 * and creates and launches sessions for secrets. The three message handlers share `_sessionLock`,
 * so only one of them edits the tab list at a time; each one filters `tabsViewModel.Tabs`, removes
 * each matching tab and then shuts down its session. `CreateSession` supplies a default launcher
 * when none is given and, for bulk opens, passes through `remoteLauncherLock` before calling
 * `CreateSessionCore`. `CreateSessionCore` prepares session data, picks the launcher, launches,
 * sets state and starts a launcher reload in the background. The helpers decide which view models
 * count as manageable on Mac.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

using Dratanor.ConnectionManager.Common;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Extensions;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Interfaces.Launchers;
using Dratanor.ConnectionManager.Common.Messages;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Models.Groups;
using Dratanor.ConnectionManager.Common.Models.Sessions;
using Dratanor.ConnectionManager.Core.Constants;
using Dratanor.ConnectionManager.Core.Exceptions;
using Dratanor.ConnectionManager.Core.I18N;
using Dratanor.ConnectionManager.Core.Managers.Events;
using Dratanor.ConnectionManager.Core.ViewModels;
using Dratanor.ConnectionManager.Core.ViewModels.Sessions;
using Dratanor.ConnectionManager.LocalStorage.Interfaces;
using Dratanor.ConnectionManager.SecretServer;
using Dratanor.ConnectionManager.SecretServer.Exceptions;
using Dratanor.ConnectionManager.SecretServer.Interfaces;
using Dratanor.ConnectionManager.SecretServer.Interfaces.Http;
using Dratanor.ConnectionManager.SecretServer.Messages;


using Microsoft.Extensions.Logging;

using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Localization;
using MvvmCross.Plugin.Messenger;

// using static Dratanor.ConnectionManager.Common.Constants.Dialogs; (no part holds this namespace/type)
// using static Dratanor.ConnectionManager.Core.Constants.Security; (no part holds this namespace/type)
using static System.FormattableString;


namespace Dratanor.ConnectionManager.Core.Managers
{
    public partial class SessionManager : ISessionManager
    {
        #region Hosting tab view model
        /// <summary>
        /// Every member except the `PropertyChanged` event throws `NotSupportedException`, so any
        /// property read or method call on this wrapper fails at runtime.
        /// </summary>
        private class HostingSessionWrapper : ISessionViewModel
        {
            public string SessionId => throw new NotSupportedException();

            public int? ProxySiteId { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

            public bool IsReconnecting { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

            public DateTime CreatedOn => throw new NotSupportedException();

            public Secret Secret => throw new NotSupportedException();

            public Secret SourceSecret { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

            public object ScreenShot => throw new NotSupportedException();

            public string Text => throw new NotSupportedException();

            public SecretGroup Group { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

            /// <summary>
            /// Explicit implementation of the get-only `ITabViewModel.Group`, which is separate
            /// from the public read-write `Group` above. Reading `Group` through an `ITabViewModel`
            /// reference lands here, and it throws like the rest.
            /// </summary>
            SecretGroup ITabViewModel.Group => throw new NotSupportedException();

            public IMvxCommand<string> ConnectionErrorCommand => throw new NotSupportedException();

            public IMvxCommand ConnectionSuccededCommand => throw new NotSupportedException();

            public IMvxCommand ConnectionLostCommand => throw new NotSupportedException();

            public bool RemovedFromView { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

            public string Tag => throw new NotSupportedException();

            public bool Selected { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

            public TabModelColor Color => throw new NotSupportedException();

            public TabModelImage? Image => throw new NotSupportedException();

            public string WindowId { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

            public IMvxCommand CloseCommand => throw new NotSupportedException();

            public IMvxCommand ReconnectCommand => throw new NotSupportedException();

            public IMvxCommand<int> ToggleFullScreenCommand => throw new NotSupportedException();

            public IMvxCommand EnterFullScreenModeCommand => throw new NotSupportedException();

            public IMvxCommand ExitFullScreenModeCommand => throw new NotSupportedException();

            public IMvxCommand FullScreenModeExitedCommand => throw new NotSupportedException();

            public IMvxCommand SetWaitStateCommand => throw new NotSupportedException();

            public bool IsInFullScreen { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

            public bool IsInWaitState => throw new NotSupportedException();

            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// The methods throw in the same way as the properties, including the task-returning
            /// ones. They throw directly rather than returning a faulted task.
            /// </summary>
            public void Close()
            {
                throw new NotSupportedException();
            }

            public Task CloseSession()
            {
                throw new NotSupportedException();
            }

            public void LockSession(bool locked)
            {
                throw new NotSupportedException();
            }

            public bool NeedSessionToClose()
            {
                throw new NotSupportedException();
            }

            public Task PauseSession()
            {
                throw new NotSupportedException();
            }

            public Task RecreateSession()
            {
                throw new NotSupportedException();
            }

            public Task ResumeSession()
            {
                throw new NotSupportedException();
            }

            public void WillDeselect()
            {
                throw new NotSupportedException();
            }
        }
        #endregion Hosting tab view model
        #region Private class members

        #region Event handlers
        /// <summary>
        /// Runs as `async void`, so an exception after the first await does not reach the message
        /// sender. The lock is taken before the `try`, so `finally` only releases a lock this
        /// handler actually holds.
        /// </summary>
        private async void OnRepositoryLock(RepositoryLockedMessage inMessage)
        {
            await _sessionLock.WaitAsync();
            // Logged only after the lock is acquired, so the message marks the point where this
            // handler begins its cleanup.
            LogInfo(
                MessageCode.SessionManagerCloseAllConnectionsAfterRepositoryLockedMessageReceived,                
                inMessage.RepositoryId);
            try
            {
                // A tab is closed only if all of these hold: it is a secret session, it has a
                // launcher, its SecretServer and ComputerSecretServerApi are non-null, and both
                // `RepositoryId` and `IdentifierProvider` of its secret equal the message's
                // repository id. For example, a tab whose `RepositoryId` matches but whose
                // `IdentifierProvider` differs stays open.
                var sessonsToRemove = tabsViewModel.Tabs.OfType<ISecretSessionViewModel>()
                    .Where(s => s.SecretSession.Launcher != null)
                    .Where(s => s.Secret.RepositoryId == inMessage.RepositoryId)
                    .Where(c => c.SecretSession.SecretServer != null)
                    .Where(c => c.SecretSession.SecretServer.ComputerSecretServerApi != null)
                    .Where(s => s.Secret.IdentifierProvider == inMessage.RepositoryId);

                // The query is lazy, so the filters are evaluated as this loop runs.
                foreach (var session in sessonsToRemove)
                {
                    // The tab is taken out of the view by its `Tag` before its session is shut
                    // down.
                    tabsViewModel.RemoveTab(session.Tag);
                    session.ShutdownSession();
                }
                LogInfo(
                    MessageCode.SessionManagerSessionsRemovedSucessfully,
                    inMessage.RepositoryId);
            }
            finally
            {
                _sessionLock.Release();
            }
        }

        /// <summary>
        /// Applies the same filter and close sequence as `OnRepositoryLock`. It then also tells the
        /// tabs view model that the repository is gone, while still holding `_sessionLock`.
        /// </summary>
        private async void OnRepositoryDeleted(RepositoryDeletedMessage inMessage)
        {
            await _sessionLock.WaitAsync();
            LogInfo(
                MessageCode.SessionManagerCloseAllConnectionsAfterDeletedRepositoryMessageReceived,                
                inMessage.RepositoryId);
            try
            {
                // The filter is identical to the lock handler's, so the same tabs are chosen for
                // the same repository id.
                var sessonsToRemove = tabsViewModel.Tabs.OfType<ISecretSessionViewModel>()
                    .Where(s => s.SecretSession.Launcher != null)
                    .Where(s => s.Secret.RepositoryId == inMessage.RepositoryId)
                    .Where(c => c.SecretSession.SecretServer != null)
                    .Where(c => c.SecretSession.SecretServer.ComputerSecretServerApi != null)
                    .Where(s => s.Secret.IdentifierProvider == inMessage.RepositoryId);

                foreach (var session in sessonsToRemove)
                {
                    tabsViewModel.RemoveTab(session.Tag);
                    session.ShutdownSession();
                }

                // Runs after the matching tabs are removed, so the tabs view model handles the
                // deletion once those sessions are already closed.
                tabsViewModel.OnRepositoryDeleted(inMessage.RepositoryId);

                LogInfo(
                    MessageCode.SessionManagerSessionsRemovedSucessfully,
                    inMessage.RepositoryId);
            }
            finally
            {
                _sessionLock.Release();
            }
        }

        /// <summary>
        /// Unlike the repository handlers, this one does not filter by repository. Every
        /// secret-session tab with a launcher and a non-null SecretServer API is closed.
        /// </summary>
        private async void OnLocalStorageUnloaded(LocalStorageUnloadedMessage inMessage)
        {
            await _sessionLock.WaitAsync();
            LogInfo(MessageCode.SessionManagerCloseAllConnectionsAfterDatabaseUnloadedMessageReceived);            
            try
            {
                // Tabs whose session has no launcher, no SecretServer, or no
                // ComputerSecretServerApi are left open.
                var sessonsToRemove = tabsViewModel.Tabs.OfType<ISecretSessionViewModel>()
                    .Where(s => s.SecretSession.Launcher != null)
                    .Where(c => c.SecretSession.SecretServer != null)
                    .Where(c => c.SecretSession.SecretServer.ComputerSecretServerApi != null);                

                foreach (var session in sessonsToRemove)
                {
                    tabsViewModel.RemoveTab(session.Tag);
                    session.ShutdownSession();
                }
                // Stored tab states are cleared after the tab removals and before the lock is
                // released.
                tabsViewModel.ClearTabStates();
                LogInfo(MessageCode.SessionManagerSessionsRemovedSucessfully);
            }
            finally
            {
                _sessionLock.Release();
            }
        }
        #endregion Event handlers

        #region Bulk open logic
        /// <summary>
        /// Wraps `CreateSessionCore` with the default-launcher choice and bulk-open throttling.
        /// With `BulkOpen` set, at most as many launches run at once as `remoteLauncherLock`
        /// admits. Exceptions from `CreateSessionCore`, such as `LauncherCanceledException`, reach
        /// the caller only after the lock has been released.
        /// </summary>
        private async Task<ISecretSession> CreateSession(SecretServerSecret inSecret, SecretLauncher inLauncher = null, string inTabTag = null, int? inProxySiteId = null)
        {
            // If inLauncher is null this means user selected default LaunchAction in UI.
            // We create new SecretLauncher here and set HasRdpPreview = true.
            // If Preview can't be created error will be reported.
            // Don't change it. It is part of the design.
            var launcher = inLauncher ?? new SecretLauncher()
            {
                LaunchAction = SecretLaunchAction.DefaultLaunchAction,
                HasRdpPreview = true,
                Type = SecretType.Rdp
            };

            // The same context decides both the wait before the launch and the release in
            // `finally`, so a waited slot is handed back.
            var context = inSecret.BulkOpenContext;

            if (context.BulkOpen)
            {
                // Both trace messages carry the operation id as `CorrelationId` through this
                // logging scope. This lets the wait and the start of one bulk-open item be matched
                // in the logs.
                using (SecretLogger.BeginScope(("CorrelationId", context.OperationId)))
                {
                    _logger.LogTrace(
                        MessageCode.SecretSessionRequestRemoteLauncher.ToEventId(),
                        "[{CorrelationId}][{SecretName}] waiting to start remote launcher"
                    );

                    // Waits for a free slot without capturing the synchronization context. The
                    // rest of the method may therefore continue on a thread-pool thread.
                    await remoteLauncherLock.WaitAsync().ConfigureAwait(false);

                    _logger.LogTrace(
                        MessageCode.SecretSessionRemoteLauncherRequested.ToEventId(),
                       "[{CorrelationId}][{SecretName}] remote launcher could start"
                    );
                }
            }

            ISecretSession outSession = null;
            try
            {
                outSession = await CreateSessionCore(inSecret, launcher, inTabTag, inProxySiteId)
                    .ConfigureAwait(false);
            }
            finally
            {
                // Released only when the slot was taken above, whether `CreateSessionCore`
                // returned or threw.
                if (context.BulkOpen)
                {
                    remoteLauncherLock.Release();
                }
            }

            return outSession;
        }
        #endregion Bulk open logic
        #region Launch logic
        /// <summary>
        /// Steps run in this order: prepare data, set `inSecret.Launchers`, pick
        /// `session.Launcher`, launch, check for cancellation, set state, then start a launcher
        /// reload. A cancelled launch throws before the state is set or the reload starts.
        /// </summary>
        private async Task<ISecretSession> CreateSessionCore(SecretServerSecret inSecret, SecretLauncher inLauncher, string inTabTag, int? inProxySiteId)
        {
            _logger.LogTrace(
                MessageCode.SessionManagerCreateSessionTraceWrapper,
                inSecret.GetSourceType(),
                inSecret.Metadata,
                inSecret.BulkOpenContext.Id);

            _logger.LogTrace(MessageCode.SessionManagerCreatePrepareSessionData,
                inSecret.BulkOpenContext.Id,
                inSecret.GetSourceType(),
                inSecret.Metadata);
            // Session data is built from the secret's own `Type`, together with the given
            // launcher, tab tag and proxy site id.
            var session = await PrepareSessionData(
                inSecret,
                inSecret.Type,
                inLauncher,
                inTabTag: inTabTag,
                inProxySiteId: inProxySiteId);

            // With no launcher, the secret's launcher list is filled from
            // `ISecretLauncherManager`, resolved from the MvvmCross IoC container.
            // `IsLauncherSuitableForSession` is passed as the filter.
            if (inLauncher == null)
            {
                _logger.LogTrace(MessageCode.SessionManagerGetAvaiableLauncher,
                    inSecret.BulkOpenContext.Id,
                    inSecret.GetSourceType(),
                    inSecret.Metadata);
                inSecret.Launchers = await Mvx.IoCProvider.Resolve<ISecretLauncherManager>().GetAvailableLaunchersAsync(inSecret, IsLauncherSuitableForSession);
            }
            else
            {
                _logger.LogTrace(MessageCode.SessionManagerUseSecretLauncher,
                    inSecret.BulkOpenContext.Id,
                    inSecret.GetSourceType(),
                    inSecret.Metadata);
                // A given launcher replaces the secret's launcher list with a one-item collection
                // holding only that launcher.
                inSecret.Launchers = new ObservableCollection<SecretLauncher>(new[] { inLauncher });
            }

            // Falls back to the secret's `DefaultLauncher`. The trace below then reads `Type` and
            // `LaunchAction` from the chosen launcher, so it must not be null here.
            session.Launcher = inLauncher ?? inSecret.DefaultLauncher;
            _logger.LogTrace(MessageCode.SessionTypeActionSelected,
                inSecret.BulkOpenContext.Id,
                inSecret.GetSourceType(),
                inSecret.Metadata,
                session.Launcher.Type,
                session.Launcher.LaunchAction);

            _logger.LogTrace(MessageCode.SessionManagerLaunchSession,
                inSecret.BulkOpenContext.Id,
                inSecret.GetSourceType(),
                inSecret.Metadata,
                inLauncher);
            await LaunchSession(session);

            // A cancelled launch is turned into `LauncherCanceledException`, so the caller gets an
            // exception rather than a session that never started.
            if (session.LaunchResult == SessionLaunchResult.Cancelled)
            {
                LogInfo(MessageCode.SessionLaunchCanceled,
                    inSecret.BulkOpenContext.Id,
                    inSecret.GetSourceType(),
                    inSecret.Metadata);
                throw new LauncherCanceledException();
            }

            _logger.LogTrace(MessageCode.SessionManagerSetSessionStates,
                inSecret.BulkOpenContext.Id,
                inSecret.GetSourceType(),
                inSecret.Metadata);

            _logger.LogTrace(MessageCode.SessionManagerSetSessionStates,
                inSecret.BulkOpenContext.Id,
                inSecret.GetSourceType(),
                inSecret.Metadata);
            SetSessionState(session);

            _logger.LogTrace(MessageCode.SessionManagerReloadSecretLaunchers,
                inSecret.BulkOpenContext.Id,
                inSecret.GetSourceType(),
                inSecret.Metadata);
            // The returned task is discarded, so the session is returned without waiting for the
            // launchers to reload.
            _ = ReloadLaunchersInternalAsync(session);

            _logger.LogTrace(MessageCode.SessionManagerSessionCreationCompleted,
                inSecret.BulkOpenContext.Id,
                inSecret.GetSourceType(),
                inSecret.Metadata);

            return session;
        }
        #endregion Launch logic
        #region Helper routines
        /// <summary>
        /// Session is considered manageable since its connection tracking is possible a) on Windows b) by using  SessionConnection.exe on MacOs
        /// </summary>
        private bool IsManageableLinuxOnMacSessionViewModel(ISessionViewModel sessionViewModel)
        {
            // The `== true` check turns a null `SecretSession` or `Launcher` (a null `bool?`) into
            // false. Non-Mac apps and view models that are not secret sessions also give false.
            return _appSettings.IsMacApp && sessionViewModel is ISecretSessionViewModel secretSessionViewModel && secretSessionViewModel.SecretSession?.Launcher?.IsSessionConnector == true;
        }

        private bool IsManageableSessionViewModel(ISessionViewModel sessionViewModel)
        {
            // On a non-Mac app every view model counts as manageable. On Mac only those passing
            // `IsManageableLinuxOnMacSessionViewModel` do. For example, a Mac secret-session tab
            // whose launcher has `IsSessionConnector` false is not manageable.
            return !_appSettings.IsMacApp || IsManageableLinuxOnMacSessionViewModel(sessionViewModel);
        }


        /// <summary>
        /// Passes the secret straight to `MapSecretData` and returns its result unchanged.
        /// </summary>
        private Secret MapSourceSecretData(Secret inSecret)
        {
            return MapSecretData(inSecret);
        }


        #endregion #helper routines
        #endregion Private class members
    }
}
