/*
 * Session view model backed by an ISecretSession that also provides screenshots.
 */
namespace Dratanor.ConnectionManager.Core.ViewModels.Sessions
{
    using System.Threading.Tasks;
    using Dratanor.ConnectionManager.SecretServer;

    public interface ISecretSessionViewModel : ISessionViewModel, IScreenshotProvider
    {
        ISecretSession SecretSession { get; }

        bool IsVideoRecording { get; }

        /// <summary>
        /// Unlike the parameterless RecreateSession inherited from ISessionViewModel, this overload
        /// takes a replacement ISecretSession.
        /// </summary>
        Task RecreateSession(ISecretSession SecretSession);

        bool IsHybridSession { get; set; }
    }
}
