/*
 * Probes a URL with an HTTP HEAD request on a thread-pool thread and returns the status code.
 * Error statuses such as 404 come back as values instead of exceptions.
 */
using System.Net;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Core.Managers;

namespace Dratanor.ConnectionManager.Core.Managers
{
    public class WebRequestManager : IWebRequestManager
    {
        public WebRequestManager()
        {
        }

        public Task<HttpStatusCode> CreateWebRequestAsync(string url)
        {
            return Task.Run(() =>
            {
                // Stays at the default value 0 when the response is not an HttpWebResponse.
                var statusCode = default(HttpStatusCode);

                var request = WebRequest.Create(url);
                request.Method = "HEAD";

                try
                {
                    using (var res = request.GetResponse() as HttpWebResponse)
                    {
                        if (res != null)
                        {
                            statusCode = res.StatusCode;
                            res.Close();
                        }
                    }
                }
                catch (WebException ex)
                {
                    // HTTP error statuses arrive as a WebException carrying the response. Only
                    // failures with no HTTP response, such as connection errors, are rethrown to
                    // the awaiting caller.
                    var errorResponse = ex.Response as HttpWebResponse;
                    if (errorResponse == null)
                    {
                        throw;
                    }

                    statusCode = errorResponse.StatusCode;
                    errorResponse.Close();
                }

                return statusCode;
            });
        }
    }
}
