/*
 * Creates, opens, recreates, closes and lists sessions built from secrets, keyed by session id.
 * TryGetSession follows the try pattern with an out parameter. BulkOpenSessions takes several
 * secrets and an optional BulkOpenContext that defaults to null. CloseSessions works per
 * repository id, while CloseAllSessions closes every session. SessionToUserInterraction runs a
 * view model implementing IMvxViewModelResult of a class-typed result, passing a parameter. Its
 * lock is awaitable; its release is synchronous.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.ViewModels.Sessions;
using MvvmCross.ViewModels;

namespace Dratanor.ConnectionManager.Core.Managers
{
    public interface ISessionManager
    {
        Task CreateSession(Secret secret);

        Task BulkOpenSessions(IEnumerable<Secret> secrets, BulkOpenContext bulkOpenContext = null);
        Task CloseSession(string sessionId);
        Task StopSessionRecording(string sessionId);
        Task EndSecretServerSession(string sessionId);

        List<ISessionViewModel> GetSessions();
        bool TryGetSession(string sessionId, out ISessionViewModel session);

        Task OpenSession(string sessionId);
        Task UpdateSessionClientConnected(string sessionId);

        Task CloseAllSessions();

        bool CheckActiveSessionsRunning();

        Task CloseSessions(string repositoryId);
        bool CheckExternalApplicationsRunning();

        Task RecreateSession(string sessionId);

        Task<TResult> SessionToUserInterraction<TViewModel, TParameter, TResult>(string sessionId, TParameter param) 
            where TViewModel : IMvxViewModelResult<TResult>
            where TResult : class;

        Task LockSessionToUserInterraction();
        void ReleaseSessionToUserInterraction();
    }
}
