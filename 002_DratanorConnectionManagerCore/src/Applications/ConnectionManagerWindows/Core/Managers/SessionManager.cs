using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Interfaces.Repository;
using Dratanor.ConnectionManager.SecretServer;
using Dratanor.ConnectionManager.SecretServer.Constants;
using Dratanor.ConnectionManager.SecretServer.Exceptions;
using DryIoc;
using MvvmCross.ViewModels;
// using Dratanor.ConnectionManager.Common.Constants.Exceptions; (no part holds it; a namespace of this name would hide another one the file names)
using Dratanor.ConnectionManager.Core.ViewModels.Sessions;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using Dratanor.ConnectionManager.SecretServer.Exceptions.Session;
using Microsoft.Extensions.Logging;
using Dratanor.ConnectionManager.SecretServer.Messages;

namespace Dratanor.ConnectionManager.Core.Managers
{
    public partial class SessionManager : ISessionManager
    {
#if CORE_OTHER_VERSION // written against another version of the product (a session opened by its ISecretSession id with Init/Open, secondary protocols and sub-sessions, RDP web proxy errors, live-edited secrets); nothing built calls them: sessions open in Dratanor.ConnectionManager.Core/Managers/SessionManager.Open.cs and Core/Managers/SessionManager.cs
        private void MergeSecretData(ISecretSession secretSession, Secret localSecret, Secret liveSecret)
        {
            secretSession.Secret = localSecret;
            secretSession.ComputerName = GetComputerName(localSecret);

            switch (localSecret.Type)
            {
                case SecretType.Rdp:
                    {
                        var newSecret = localSecret as RdpSecret;

                        switch (liveSecret.Type)
                        {
                            case SecretType.Rdp:
                                {
                                    var fullRdpSecret = liveSecret as RdpSecret;

                                    newSecret.UserName = fullRdpSecret.UserName;
                                    newSecret.Password = fullRdpSecret.Password;
                                    newSecret.Domain = fullRdpSecret.Domain;

                                    newSecret.UseSshProxy = fullRdpSecret.UseSshProxy;
                                    newSecret.SshProxyHost = fullRdpSecret.SshProxyHost;
                                    newSecret.SshProxyPassword = fullRdpSecret.SshProxyPassword;
                                    newSecret.SshProxyPort = fullRdpSecret.SshProxyPort;
                                    newSecret.SshProxyUserName = fullRdpSecret.SshProxyUserName;
                                    newSecret.SshPublicKeyFingerPrint = fullRdpSecret.SshPublicKeyFingerPrint;
                                    newSecret.IsRdpProxy = fullRdpSecret.IsRdpProxy;

                                    if (!newSecret.IsRdpProxy)
                                    {
                                        if (fullRdpSecret.ComputerName != newSecret.ComputerName)
                                        {
                                            if (IsRdpProxy(fullRdpSecret))
                                            {
                                                newSecret.IsRdpProxy = true;
                                            }
                                        }
                                    }

                                    if (newSecret.IsRdpProxy)
                                    {
                                        newSecret.ComputerName = fullRdpSecret.ComputerName;
                                        newSecret.Port = fullRdpSecret.Port;
                                    }
                                }
                                break;
                            case SecretType.Ssh:
                                {
                                    var fullSshSecret = liveSecret as SshSecret;

                                    newSecret.UserName = fullSshSecret.UserName;
                                    newSecret.Password = fullSshSecret.Password;
                                }
                                break;
                            default:
                                {
                                    // Should never happen
                                    throw new NotSupportedException();
                                }
                        }
                    }
                    break;
                case SecretType.Ssh:
                    {
                        var newSecret = localSecret as SshSecret;

                        switch (liveSecret.Type)
                        {
                            case SecretType.Rdp:
                                {
                                    var fullRdpSecret = liveSecret as RdpSecret;

                                    newSecret.UserName = fullRdpSecret.UserName;
                                    newSecret.Password = fullRdpSecret.Password;
                                }
                                break;
                            case SecretType.Ssh:
                                {
                                    var fullSshSecret = liveSecret as SshSecret;

                                    newSecret.UserName = fullSshSecret.UserName;
                                    newSecret.Password = fullSshSecret.Password;
                                    newSecret.Passphrase = fullSshSecret.Passphrase;
                                    newSecret.PrivateKeyBuffer = fullSshSecret.PrivateKeyBuffer;
                                    newSecret.PrivateKeyFile = fullSshSecret.PrivateKeyFile;

                                    if (fullSshSecret.IsSshProxy)
                                    {
                                        newSecret.ComputerName = fullSshSecret.ComputerName;
                                        newSecret.Port = fullSshSecret.Port;
                                        newSecret.IsSshProxy = true;
                                    }
                                }
                                break;
                            default:
                                {
                                    // Should never happen
                                    throw new NotSupportedException();
                                }
                        }
                    }
                    break;
                default:
                    {
                        // Should never happen
                        throw new NotSupportedException();
                    }
            }
        }

        private bool IsRdpProxy(RdpSecret fullRdpSecret)
        {
            if (string.IsNullOrEmpty(fullRdpSecret.ComputerName))
            {
                return false;
            }

            if (string.IsNullOrEmpty(fullRdpSecret.UserName) ||
                string.IsNullOrEmpty(fullRdpSecret.Domain))
            {
                return false;
            }

            if (Guid.TryParse(fullRdpSecret.UserName, out var uIdStr))
            {
                if (Guid.TryParse(fullRdpSecret.Domain, out var domainStr))
                {
                    return !fullRdpSecret.Domain.Contains("-");
                }
            }

            return false;
        }

        private static bool IsRemoteProxyError(AccessSecretError accessSecretError)
        {
            switch (accessSecretError)
            {
                case AccessSecretError.RestrictedAccessToRdpWebProxy:
                case AccessSecretError.RdpWebProxyAuthenticationRequired:
                case AccessSecretError.MissingRdpWebProxyCredentials:
                case AccessSecretError.InvalidRdpWebProxyCredentials:
                case AccessSecretError.InvalidRdpWebProxyCertificate:
                    return true;
            }

            return false;
        }

        private async Task<ISessionViewModel> CreateSession(SecretServerSecret liveEditedSecret, string cancelToken)
        {
            await _sessionLock.WaitAsync();
            try
            {
                var secretSession = await _secretSessionManager.GetSessionById(liveEditedSecret.SecretSessionId);

                if (secretSession.SecretType != liveEditedSecret.Type)
                {
                    secretSession = await _secretSessionManager.OpenSession(liveEditedSecret);
                }
                else
                {
                    secretSession = await UpdateSession(secretSession, liveEditedSecret);
                }

                var firstProtocol = new SessionProtocol(secretSession.SecretType);

                var sessionVM = _scope.Resolve<ISessionViewModel>(liveEditedSecret.Type.ToString());
                await sessionVM.Init(secretSession, firstProtocol, cancelToken);

                _sessions[secretSession.Id] = sessionVM;
                await sessionVM.Open();

                // Init secondaries protocols
                if (secretSession.SessionProtocols != null)
                {
                    foreach (var protocol in secretSession.SessionProtocols)
                    {
                        if (protocol.SecretType.HasValue)
                        {
                            await sessionVM.AddSecondaryProtocol(new SessionProtocol(protocol.SecretType.Value));
                        }
                    }
                }

                if (secretSession.IsLauncher)
                {
                    var logger = _scope.Resolve<ILoggerFactory>();
                    var subSecretSession = await CreateSubSession(GetSubSecretMessage(secretSession));
                    var subSessionVm = _scope.Resolve<ISessionViewModel>(secretSession.SecretType.ToString());
                    subSessionVm.SetLogger(logger.CreateLogger($"SubSession Session {subSecretSession.Id}"));
                    await subSessionVm.Init(subSecretSession, null, cancelToken);
                    _sessions[subSecretSession.Id] = subSessionVm;
                    sessionVM.AddSubSession(subSessionVm);
                }

                return sessionVM;
            }
            finally
            {
                _sessionLock.Release();
            }
        }

#endif

        private async Task<bool> CreateSession(RecentSecret recentSecret, string cancelToken)
        {
            var repository = _repositoriesProvider.GetRepository(recentSecret.SecretRepositoryId);
            var secretAdapter = GetSecretRepositoryAdapter(repository.Id);
            var liveEditedSecret = await secretAdapter.GetSecret(recentSecret.Id);

            await CreateSession(liveEditedSecret);
            return true;
        }

        private ISecretRepositoryAdapter GetSecretRepositoryAdapter(string repositoryId)
        {
            var repository = _repositoriesProvider.GetRepository(repositoryId);
            var secretAdapter = _scope.Resolve<ISecretRepositoryAdapter>(repository.Type.ToString());
            secretAdapter.Connect(repository);
            _repositoryAdapters[repository.Id] = secretAdapter;
            return secretAdapter;
        }

#if CORE_OTHER_VERSION // session states, primary/secondary sessions and queued reopening of another version; CloseSession(string) closes through CloseActiveSession (source/Dratanor.ConnectionManager.Core/Managers/SessionManager.cs)
        private async Task CloseSession(ISessionViewModel session)
        {
            if (session.State == SessionState.Closed)
            {
                return;
            }

            await session.Close();

            _sessions.TryRemove(session.SecretSession.Id, out var _);

            if (!session.IsPrimary)
            {
                return;
            }

            if (session.AreQueuedSessionsToReopen)
            {
                if (!_sessions.Values.Any(s => s.IsPrimary &&
                                               s.SecretSession.Id != session.SecretSession.Id &&
                                               session.SecretSession.SecretId == s.SecretSession.SecretId))
                {
                    await CreateSession(session.NextSecret, CancellationToken.None.ToString());
                }
            }
        }
#endif

        private string GenerateSecretSessionId()
        {
            return Guid.NewGuid().ToString();
        }

        #region ISessionManager impl

        public List<ISessionViewModel> GetSessions()
        {
            return _sessions.Values.ToList();
        }

        public bool TryGetSession(string sessionId, out ISessionViewModel session)
        {
            return _sessions.TryGetValue(sessionId, out session);
        }

        public async Task UpdateSessionClientConnected(string sessionId)
        {
            if (_sessions.TryGetValue(sessionId, out var session))
            {
                await ConnectToSessionPage(sessionId);

                var localConfirmedSecret = session.Secret;

#if CORE_OTHER_VERSION // reblur sub-sessions of another version (IsReblur, CreateReblurSession, Init, AddSubSession, Open exist nowhere)
                if (localConfirmedSecret is RdpSecret)
                {
                    var localConfirmedRdpSecret = (RdpSecret)localConfirmedSecret;

                    if (localConfirmedRdpSecret.IsReblur || localConfirmedRdpSecret.UseReblur)
                    {
                        var reblurSecretSession = await _secretSessionManager.CreateReblurSession(localConfirmedRdpSecret);
                        var reblurSessionVM = _scope.Resolve<ISessionViewModel>(SecretType.Rdp.ToString());
                        await reblurSessionVM.Init(reblurSecretSession, null, CancellationToken.None.ToString());

                        _sessions[reblurSecretSession.Id] = reblurSessionVM;
                        session.AddSubSession(reblurSessionVM);
                        await reblurSessionVM.Open();
                    }
                }
#endif
            }
        }

        public async Task OpenSession(string sessionId)
        {
            if (_sessions.TryGetValue(sessionId, out var session))
            {
                await _navigationService.Navigate(new ActiveSessionViewModel { SessionId = session.SessionId });
            }
        }

        public async Task LockSessionToUserInterraction()
        {
            await _sessionLock.WaitAsync();
        }

        public void ReleaseSessionToUserInterraction()
        {
            _sessionLock.Release();
        }

#if CORE_DUPLICATE // built once: source/Dratanor.ConnectionManager.Core/Managers/SessionManager.cs (NavigateForResult, named as ISessionManager calls it)
        public async Task<TResult> SessionToUserInterraction<TViewModel, TParameter, TResult>(string sessionId, TParameter param) where TViewModel : IMvxViewModelResult<TResult> where TResult : class
        {
            await _sessionLock.WaitAsync();
            try
            {
                var result = await _sessions[sessionId].SessionToUserInterraction<TViewModel, TParameter, TResult>(param);
                return result;
            }
            finally
            {
                _sessionLock.Release();
            }
        }
#endif


#if CORE_DUPLICATE // built once: Dratanor.ConnectionManager.Core/Managers/SessionManager.SessionEnd.cs (inactivity, end) and SessionManager.SecretServerSession.cs (warning), which the constructor subscribes
        private async void OnWarningSessionMessage(WarningSecretServerSessionMessage warningMessage)
        {
            if (_sessions.TryGetValue(warningMessage.SessionId, out var session))
            {
                if (session.ProcessingWarningInProgress == false &&
                    session.SecretSession.WarningMessageType == warningMessage.WarningMessageType)
                {
                    session.OnSessionEndingInformed();
                    if (session.IsPrimary)
                    {
                        await session.ReleaseSessionsToReopen();
                    }

                    session.ProcessingWarningInProgress = true;
                }
            }
        }

        private async void OnInactivitySessionMessage(InactivitySecretServerSessionMessage inactivityMessage)
        {
            if (_sessions.TryGetValue(inactivityMessage.SessionId, out var session))
            {
                if (session.ProcessingWarningInProgress == false &&
                    session.SecretSession.WarningMessageType == inactivityMessage.WarningMessageType)
                {
                    session.OnSessionEndingInformed();
                    if (session.IsPrimary)
                    {
                        await session.ReleaseSessionsToReopen();
                    }

                    session.ProcessingWarningInProgress = true;
                }
            }
        }

        private async void OnEndSessionMessage(EndSecretServerSessionMessage endMessage)
        {
            if (_sessions.TryGetValue(endMessage.SessionId, out var session))
            {
                session.OnSessionEndingInformed();

                var secretSession = await _secretSessionManager.CloseSession(endMessage);
                
                await ClosePrimarySession(endMessage.SessionId,
                                          endMessage,
                                          secretSession,
                                          !string.IsNullOrWhiteSpace(endMessage.SessionLimitNotificationType));
            }
        }

        private async Task ClosePrimarySession(string sessionId, EndSecretServerSessionMessage endMessage, ISecretSession secretSession, bool canRescheduleReopen = true)
        {
            if (_sessions.TryGetValue(sessionId, out var session))
            {
                if (!session.IsPrimary)
                {
                    return;
                }

                if (secretSession.ErrorCode != AccessSecretError.NoError)
                {
                    if (session.Protocol == SecretType.Rdp &&
                        IsRemoteProxyError(secretSession.ErrorCode))
                    {
                        var repository = _repositoriesProvider.GetRepository(secretSession.Secret.RepositoryId);
                        var secretAdapter = GetSecretRepositoryAdapter(repository.Id);
                        var errorSecret = (SecretServerSecret)await secretAdapter.GetSecret(secretSession.Secret.Id);
                        errorSecret.UseSshProxy = false;
                        errorSecret.SshProxyHost = string.Empty;
                        errorSecret.SshProxyUserName = string.Empty;
                        errorSecret.SshProxyPassword = string.Empty;
                        errorSecret.SshProxyPort = 0;

                        errorSecret.UseRdpProxy = false;
                        errorSecret.RdpProxyHost = string.Empty;
                        errorSecret.RdpProxyUserName = string.Empty;
                        errorSecret.RdpProxyPassword = string.Empty;
                        errorSecret.RdpProxyPort = 0;

                        errorSecret.ConfirmedSecret = null;

                        await _repositoriesProvider.UpdateSecret(errorSecret);

                        await CreateSession(repository.Id, secretSession.Secret.Id, CancellationToken.None.ToString());
                    }
                }

                await session.ReleaseSessionsToReopen(canRescheduleReopen);
                await CloseSession(session);
            }
        }
#endif

        private Task<ISecretSession> CreateSubSession(ProtocolHandlerLauncherSecret launcherSecret)
        {
            return _secretSessionManager.OpenSession(launcherSecret);
        }

#if CORE_OTHER_VERSION // nothing publishes the message nor subscribes the handler, and no session view model holds SetAccessToken
        public async void OnGetAccessTokenSessionMessage(RetrieveForControlSecretServerSessionMessage message)
        {
            if (_sessions.TryGetValue(message.SessionId, out var session))
            {
                await session.SetAccessToken(message);
            }
        }
#endif

        public async Task CloseSession(string sessionId)
        {
            if (_sessions.TryRemove(sessionId, out var session))
            {
                await CloseActiveSession(session);
            }
        }

#if CORE_DUPLICATE // built once: Dratanor.ConnectionManager.Core/Managers/SessionManager.SecretServerSession.cs (CloseConnection, named as ISessionManager calls it)
        public async Task StopSessionRecording(string sessionId)
        {
            if (_sessions.TryGetValue(sessionId, out var session))
            {
                await session.StopFileRecording();
            }
        }
#endif

        public async Task EndSecretServerSession(string sessionId)
        {
            if (_sessions.TryGetValue(sessionId, out var session))
            {
                await EndSecretServerSession(session);
            }
        }

        public async Task CloseAllSessions()
        {
            var copy = new List<ISessionViewModel>(_sessions.Values);
            foreach (var session in copy)
            {
                try
                {
                    await EndSecretServerSession(session);
                    await session.CloseSession();
                }
                catch (Exception e)
                {
                    if (e is SecretServerEntityNotFoundException)
                    {
                        await session.CloseSession();
                    }
                }
            }

            _sessions = new ConcurrentDictionary<string, ISessionViewModel>();
        }

#if CORE_OTHER_VERSION // primary/secondary sessions and sub-sessions of another version; CloseSessions is in Dratanor.ConnectionManager.Core/Managers/SessionManager.Close.cs
        public async Task CloseSessions(string repositoryId)
        {
            var sessions = _sessions.Values.Where(s => s.IsPrimary && s.SecretSession != null && s.SecretSession.RepositoryId == repositoryId).ToList();

            foreach (var session in sessions)
            {
                try
                {
                    var subSessions = _sessions.Values.Where(s => s.IsSecondary && s.SecretSession != null &&
                                                         s.SecretSession.RepositoryId == repositoryId &&
                                                         s.SecretSession.SubSecretId == session.SecretSession.SecretId).ToList();

                    if (subSessions.Any())
                    {
                        await session.CloseSubSessions(subSessions);
                        foreach (var subSession in subSessions)
                        {
                            await subSession.EndSecretServerSession();
                            await subSession.Close();
                        }
                    }
    
                    await session.EndSecretServerSession();
                    await session.Close();
                }
                catch (Exception e)
                {
                    if (e is SecretSessionException exception && exception.ErrorType == SessionErrorType.NotFound)
                    {
                        await session.Close();
                    }
                }
            }
        }
#endif

#if CORE_DUPLICATE // built once: Dratanor.ConnectionManager.Core/Managers/SessionManager.Recreate.cs (Recreate, named as ISessionManager calls it)
        public async Task RecreateSession(string sessionId)
        {
            if (_sessions.TryGetValue(sessionId, out var session))
            {
                var localSecret = session.Secret;

                await CloseSession(session);

                if (localSecret is SecretServerSecret secretServerSecret)
                {
                    secretServerSecret.ConfirmedSecret = null;
                    await CreateSession(secretServerSecret, CancellationToken.None.ToString());
                }
            }
        }
#endif

#if CORE_OTHER_VERSION // nothing calls it; no session view model holds UpdateSession
        private async Task UpdateSession(string cancelToken, ISessionViewModel session, Secret localSecret)
        {
            if (session.Secret != localSecret)
            {
                await session.UpdateSession(localSecret, cancelToken);
            }
        }
#endif

        private bool IsLauncherConnectorRunning(string sessionId)
        {
            if (_sessions.TryGetValue(sessionId, out var session))
            {
                if (session is ISecretSessionViewModel secretSessionViewModel && secretSessionViewModel.IsHybridSession)
                {
                    return secretSessionViewModel.SecretSession?.Launcher?.IsSessionConnector == true;
                }
            }

            return false;
        }

        #endregion
    }
}
