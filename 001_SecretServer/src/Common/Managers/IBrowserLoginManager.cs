/*
 * Declares browser-based login: getting a SecretServerToken from an external browser at a URL with
 * a cancellation completion source, setting a connection's token from a launcher secret, and
 * opening an empty browser.
 */
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.SecretServer.Connections;

namespace Dratanor.ConnectionManager.Common.Managers
{
    public interface IBrowserLoginManager
    {
        Task<SecretServerToken> LoginExternalBrowser(string url, TaskCompletionSource<CancelationReasonEnum> cancelToken);

        Task SetTokenForConnection(ProtocolHandlerLauncherSecret externalLauncherSecret);

        Task<PlatformToken> ShowEmptyExternalBrowser(SecretServerRepository repository, IVaultConnection connection, SecretServerSecret secret);
    }
}
