/*
 * Disposable HTTP client contract for GET, POST and PUT calls, plus a settable access token read
 * back by GetAccessToken.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Dratanor.ConnectionManager.Common.Network
{
    public interface ICMHttpClient : IDisposable
    {
        Task<HttpResponseMessage> GetAsync(string requestUri);
        Task<HttpResponseMessage> PostAsync(string requestUri, HttpContent content);
        Task<HttpResponseMessage> PutAsync(string requestUri, HttpContent content);
        void SetAccessToken(string accessToken);
        string GetAccessToken();
    }
}
