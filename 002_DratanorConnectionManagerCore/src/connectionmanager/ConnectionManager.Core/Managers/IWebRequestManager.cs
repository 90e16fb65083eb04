/*
 * Sends a web request to a URL and asynchronously returns the HTTP status code.
 */
using System.Net;
using System.Threading.Tasks;

namespace Dratanor.ConnectionManager.Core.Managers
{
    public interface IWebRequestManager
    {
        Task<HttpStatusCode> CreateWebRequestAsync(string url);
    }
}
