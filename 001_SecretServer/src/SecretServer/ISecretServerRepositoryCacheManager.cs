/*
 * Declares two internal contracts: getting or resetting the cache for a repository, and background
 * work for a session. That work starts with the session GUID, an inactivity timeout in minutes and
 * a callback interval in seconds, tracks client connects and disconnects, and stops recording.
 */
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Models;

namespace Dratanor.ConnectionManager.SecretServer
{
    internal interface ISecretServerRepositoryCacheManager
    {
        Task<ISecretServerRepositoryCache> GetCache(SecretRepository repository);
        Task ResetCache(SecretRepository repository);
    }

    internal interface ISecretServerSessionBackgroundWork
    {
        void Start(System.Guid secretServerSessionGuid, int inactivityTimeoutMinutes, int sessionCallbackIntervalSeconds);
        Task UpdateSessionClientConnected(IScreenshotProvider screenshotProvider);
        Task UpdateSessionClientDisconnected();
        Task StopSessionRecording();
    }
}
