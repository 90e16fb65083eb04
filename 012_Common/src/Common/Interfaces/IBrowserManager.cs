using System.Threading.Tasks;

namespace Dratanor.ConnectionManager.Common.Interfaces
{
    public interface IBrowserManager
    {
        /// <summary>
        /// Plain counterpart to OpenLoginUrl, without the protocol-handler flag.
        /// </summary>
        void OpenUrl(string url);

        /// <summary>
        /// Opens the specified URL
        /// </summary>
        /// <param name="isPHCall">isPHCall true if the call is being made via a protocol handler call </param>
        void OpenLoginUrl(string url, bool isPHCall = false);
        Task RunExternalApplication(string app, string args);
    }
}
