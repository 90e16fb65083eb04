using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using Dratanor.ConnectionManager.Common.Interfaces;
using MvvmCross;

namespace Dratanor.ConnectionManager.Common.Network
{
    /// <summary>
    /// Class CMHttpClientLight inherits from <see cref="HttpClient"/>
    /// </summary>
    /// <seealso cref="System.Net.Http.HttpClient" />
    public class CMHttpClientLight : HttpClient
    {
        /// <summary>
        /// The user agent
        /// </summary>
        private const string userAgent = "vault-application";

        /// <summary>
        /// Initializes a new instance of the <see cref="CMHttpClientLight" /> class.
        /// </summary>
        public CMHttpClientLight() : base()
        {
            // Both constructors call this so that every instance sends the same User-Agent as
            // CMHttpClient.
            initializeClient();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CMHttpClientLight" /> class.
        /// </summary>
        /// <param name="handler">The handler.</param>
        public CMHttpClientLight(HttpClientHandler handler) : base((HttpMessageHandler)handler)
        {
            // The base HttpClient takes ownership of the handler and disposes it along with the
            // client.
            initializeClient();
        }
        #region Private Methods
        /// <summary>
        /// Initializes the client.
        /// </summary>
        private void initializeClient()
        {
            // Called once per instance. A second call would append a duplicate User-Agent value.
            this.DefaultRequestHeaders.Add("User-Agent", userAgent);
        }
        #endregion
    }
}
