/*
 * Provides the shared HTTP plumbing for the Secret Server clients: CreateHttpClient builds the
 * ICMHttpClient that SetAccessToken and derived request code use, so it must run first. Derived
 * classes pass non-success responses to ProcessRequestErrorResponse or ProcessTokenErrorResponse,
 * which turn them into typed exceptions, and pass caught exceptions to ProcessException, which
 * logs and maps them. For error text, the helpers prefer a JSON message, then the flattened and
 * truncated raw body, then a fixed fallback.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Network;
using Dratanor.ConnectionManager.SecretServer.Converters;
using Dratanor.ConnectionManager.SecretServer.Exceptions;
using Dratanor.ConnectionManager.SecretServer.Models.SecretServer;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Dratanor.ConnectionManager.SecretServer.Clients
{
    internal interface ISecretClientBase : IDisposable
    {
        void CreateHttpClient(Uri url, TimeSpan timeout, bool bypassHttpsErrors, string acceptHeader = "application/json", string requestHeaderName = null, string requestHeaderVal = null, bool connection = false);
        void SetAccessToken(string accessToken);
    }

    internal abstract class SecretServerClientBase<T> : ISecretClientBase
    {
        /// <summary>
        /// Used by LogException and by the ignored bad-request branch; this class never assigns it,
        /// so a derived type must set it before those paths run.
        /// </summary>
        protected ILogger<T> log;
        /// <summary>
        /// Replaced on each CreateHttpClient call; the old instance is disposed first, and Dispose
        /// releases the current one.
        /// </summary>
        protected ICMHttpClient HttpClient;
        /// <summary>
        /// Cap for raw body text in SafeErrorText; longer text is cut to this many characters and
        /// then "..." is appended.
        /// </summary>
        private const int MaxErrorTextLength = 200;

        protected SecretServerClientBase()
        {
        }

        /// <summary>
        /// Maps the status code to an exception. A 400 whose ErrorCode equals codeToIgnore is
        /// logged and returns normally. A success status falls into the default branch and also
        /// returns without throwing.
        /// </summary>
        protected async Task ProcessRequestErrorResponse(System.Net.Http.HttpResponseMessage response, string codeToIgnore = "")
        {
            switch (response.StatusCode)
            {
                case HttpStatusCode.Unauthorized:
                    var unauthorizedContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    // The request URI is attached when known; if the request message or its URI is
                    // missing, an empty string is passed instead.
                    throw new RequestAuthErrorException(SafeDeserialize<AuthenticationFailedResponse>(unauthorizedContent)?.Message ?? SafeErrorText(unauthorizedContent, "Unable to process requested"), response.RequestMessage?.RequestUri?.ToString() ?? string.Empty);
                case HttpStatusCode.Forbidden:
                    var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    throw new RequestAuthErrorException(SafeDeserialize<AuthenticationFailedResponse>(content)?.Message ?? SafeErrorText(content, "The Service did not recognize the access token"), response.RequestMessage?.RequestUri?.ToString() ?? string.Empty);
                case HttpStatusCode.InternalServerError:
                    var internalServerContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    throw new RequestInternalServerErrorException(SafeDeserialize<InternalServerErrorResponse>(internalServerContent)?.Message ?? SafeErrorText(internalServerContent, "Internal server error"));
                case HttpStatusCode.BadRequest:
                    var badRequestContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var errorResponse = SafeDeserialize<BadRequestResponse>(badRequestContent);
                    // If the body is blank or not valid JSON, a response is built from the body
                    // text, so RequestBadException always gets a non-null payload. The ErrorCode
                    // of that built response keeps its default value.
                    if (errorResponse == null)
                    {
                        errorResponse = new BadRequestResponse { Message = SafeErrorText(badRequestContent, "Service returned bad request") };
                    }

                    if (errorResponse.ErrorCode == codeToIgnore)
                    {
                        log.LogInformation("Exception ignored during ProcessRequestErrorResponse. ErrorCode: {ErrorMessage}", errorResponse.Message);
                        break;
                    }

                    throw new RequestBadException(errorResponse);
                default:
                    // all other errors
                    response.EnsureSuccessStatusCode();

                    break;
            }
        }

        /// <summary>
        /// 404 and 400 get readable messages; the 400 body is deserialized directly rather than
        /// through SafeDeserialize, so a parse failure propagates as the JSON library's exception.
        /// </summary>
        protected async Task ProcessTokenErrorResponse(System.Net.Http.HttpResponseMessage response)
        {
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                throw new ConnectionErrorFromServerException("Service not found. Check the URL and try again.");
            }
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                throw new ConnectionErrorFromServerException(Newtonsoft.Json.JsonConvert.DeserializeObject<TokenErrorResponse>(content).error);
            }

            response.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Returns the exception for the caller to throw. HttpRequestException is checked first and
        /// becomes an SSL or a network error. OperationCanceledException, which includes
        /// TaskCanceledException, becomes a timeout. JsonReaderException is taken to mean the URL
        /// is not a vault. Any other exception is returned unchanged.
        /// </summary>
        protected Exception ProcessException(Exception ex)
        {
            Exception resultEx = null;

            LogException(ex);

            if (ex is System.Net.Http.HttpRequestException httpEx)
            {
                if (Utills.DetectSSLException(httpEx, out string errorMessage))
                {
                    resultEx = new Exceptions.RequestNetworkSslException(errorMessage);
                }
                else
                {
                    resultEx = new Exceptions.RequestNetworkErrorException(ex);
                }
            }
            else if (ex is System.OperationCanceledException)
            {
                resultEx = new Exceptions.RequestNetworkTimeoutException();
            }
            else if (ex is JsonReaderException)
            {
                resultEx = new Exception("The vault url entered does not appear to be a valid Secret Server vault. Please check and try again or contact support for further assistance.");
            }
            else
            {
                resultEx = ex;
            }

            return resultEx;
        }

        private void LogException(Exception ex)
        {
            // Auth failures log only the message at Debug; all other exceptions log the full
            // ToString, including the stack trace, at Error.
            if (ex is Exceptions.RequestAuthErrorException)
            {
                log.LogDebug(ex.Message);
            }
            else
            {
                log.LogError("Connect to server error, {exception}", ex.ToString());
            }
        }

        /// <summary>
        /// Returns null for blank input or for any deserialization exception, so callers can fall
        /// back with ??.
        /// </summary>
        private static TResult SafeDeserialize<TResult>(string content) where TResult : class
        {
            if (string.IsNullOrWhiteSpace(content))
            {
                return null;
            }

            try
            {
                return JsonConvert.DeserializeObject<TResult>(content);
            }
            catch
            {
                return null;
            }
        }

        private static string SafeErrorText(string content, string fallback)
        {
            if (string.IsNullOrWhiteSpace(content))
            {
                return fallback;
            }

            // Collapses line breaks and tabs into single spaces, so "a\r\n\tb" becomes "a b".
            var cleaned = string.Join(" ", content.Split(new[] { '\r', '\n', '\t' }, StringSplitOptions.RemoveEmptyEntries)).Trim();
            if (cleaned.Length == 0)
            {
                return fallback;
            }

            // Example: a 250-character body yields its first 200 characters plus "...", 203
            // characters in all.
            return cleaned.Length <= MaxErrorTextLength
                ? cleaned
                : cleaned.Substring(0, MaxErrorTextLength) + "...";
        }

        /// <summary>
        /// Disposing the previous client first lets callers switch URL, timeout or headers by
        /// calling this again without leaving the old client open.
        /// </summary>
        public void CreateHttpClient(Uri url, TimeSpan timeout, bool bypassHttpsErrors, string acceptHeader = "application/json", string requestHeaderName = null, string requestHeaderVal = null, bool connection = false)
        {
            HttpClient?.Dispose();

            HttpClient = new CMHttpClient(url, timeout, bypassHttpsErrors, acceptHeader, requestHeaderName, requestHeaderVal, connection);
        }

        /// <summary>
        /// Requires CreateHttpClient to have run; HttpClient is dereferenced without a null check.
        /// </summary>
        public void SetAccessToken(string accessToken)
        {
            HttpClient.SetAccessToken(accessToken);
        }

        /// <summary>
        /// The null-conditional call lets Dispose run even if CreateHttpClient was never called.
        /// </summary>
        public void Dispose()
        {
            HttpClient?.Dispose();
        }
    }
}
