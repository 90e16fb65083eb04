using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Models;

namespace Dratanor.ConnectionManager.SecretServer
{
    /// <summary>
    /// Both OpenSession overloads return ISecretSession, so either result can be passed to
    /// CloseSession and StopSessionRecording.
    /// </summary>
    public interface ISecretSessionManager
    {
        /// <summary>
        /// Creates and starts secret server session session.
        /// If session recording is required OpenSession method will try to prepare and start recording.
        /// </summary>
        /// <param name="repository"></param>
        /// <param name="secret"></param>
        /// <param name="launcher"></param>
        /// <param name="promptFieldValue"></param>
        /// <returns></returns>
        Task<ISecretSession> OpenSession(SecretServerRepository repository, SecretServerSecret secret, SecretLauncher launcher, string promptFieldValue, int? siteId);

        /// <summary>
        /// Stops secret server session, will attempt to stop recording if session has recording capabilities
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        Task CloseSession(ISecretSession session);

        /// <summary>
        /// Stops recording inside session. Recording does not start automatically. OpenSession would attempt to start recording if the session.SecretSessionRecordRequired == true
        /// When application callback is called SecretServerSessionManager would stop recording automatically if recording is active. This method is used to stop recording explicitly
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        Task StopSessionRecording(ISecretSession session);

        /// <summary>
        /// Marks session as connected and indicate that recording is active. Session inactivity timeout will start counting. Client should call UpdateSessionCientConnected ASAP in order to get session inactivity expirity resetted and to get multiple sessions on single backend to start sequentially
        /// </summary>
        /// <returns></returns>
        Task UpdateSessionClientConnected(ISecretSession session, IScreenshotProvider screenshotProvider);

        /// <summary>
        /// Opens session without secret server session backend using launcher secret
        /// </summary>
        /// <param name="externalLauncherSecret"></param>
        /// <returns></returns>
        Task<ISecretSession> OpenSession(ProtocolHandlerLauncherSecret externalLauncherSecret);

        /// <summary>
        /// Get the secret server token from Connection Manager Launcher web service
        /// </summary>
        /// <param name="secret"></param>
        /// <returns>The secret server token</returns>
        Task<SecretServerToken> GetTokenFromConnectionManagerLauncher(ProtocolHandlerLauncherSecret secret);
    }
}
