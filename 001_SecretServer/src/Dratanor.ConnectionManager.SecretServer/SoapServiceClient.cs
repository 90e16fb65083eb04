/*
 * Sends SOAP 1.2 requests over HTTP and turns the replies into model objects or typed exceptions.
 * Each public operation fills a fixed XML template with string.Format and builds a POST through
 * CreateRequest. It sends that POST on the shared httpClient field. Operations that return data
 * then scan the reply with ParseResponse for one named element and deserialize it with
 * XmlSerializer. Every exception raised inside an operation goes through ProcessException, which
 * logs it and maps network and cancellation errors to the project's request exceptions. The
 * BypassHttpsErrors setter and Close dispose the client and handler that all operations share, and
 * Url is read each time a request is built.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Net.Http;
using System.Xml;
using System.IO;
using System.Security.Cryptography;
using Microsoft.Extensions.Logging;
using Dratanor.ConnectionManager.SecretServer.Models;
using Dratanor.ConnectionManager.SecretServer.Converters;
using Dratanor.ConnectionManager.Common.Network;
using Dratanor.ConnectionManager.SecretServer.Exceptions;
using System.Net.Http.Headers;
using Dratanor.ConnectionManager.SecretServer.Models.SoapService;
using System.Xml.Serialization;

namespace Dratanor.ConnectionManager.SecretServer
{
    /// <summary>
    /// Holds one HttpClient (optionally with its own HttpClientHandler), which is replaced whenever
    /// BypassHttpsErrors is assigned and released by Close or Dispose.
    /// </summary>
    internal class SoapServiceClient : ISoapServiceClient, IDisposable
    {
        #region Constants

        /// <summary>
        /// Every template below is a composite format string whose numbered placeholders are filled
        /// by string.Format with no XML escaping, so each inserted value must already be valid
        /// element text. The indentation whitespace is sent as part of the request body.
        /// </summary>
        private const string GetLauncherArgumentsRequestTemplete =
                                "<?xml version = \"1.0\" encoding=\"UTF-8\"?>\n" +
                                "                                                                        <soap:Envelope xmlns:soap=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:urn=\"urn:thesecretserver.com\">\n" +
                                "                                                                           <soap:Header/>\n" +
                                "                                                                           <soap:Body>\n" +
                                "                                                                              <urn:GetLauncherArguments>\n" +
                                "                                                                                 <urn:guid>{0}</urn:guid>\n" +
                                "                                                                                 <urn:version>{1}</urn:version>\n" +
                                "                                                                              </urn:GetLauncherArguments>\n" +
                                "                                                                           </soap:Body>\n" +
                                "                                                                        </soap:Envelope>";

        /// <summary>
        /// Filled by EndSession, with {0} as the session key string passed in.
        /// </summary>
        private const string EndSessionRequestTemplete =
                                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" +
                                "                                                            <soap:Envelope xmlns:soap=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:urn=\"urn:thesecretserver.com\">\n" +
                                "                                                          <soap:Body>\n" +
                                "                                                            <urn:EndSession>\n" +
                                "                                                              <urn:sessionKey>{0}</urn:sessionKey>\n" +
                                "                                                            </urn:EndSession >\n" +
                                "                                                          </soap:Body>\n" +
                                "                                                        </soap:Envelope>";

        /// <summary>
        /// Filled by GetGetSymmetricKey: {0} is the GUID in its default hyphenated form and {1} is
        /// the single-line Base64 text of the public key blob.
        /// </summary>
        private const string GetSymetricKeyRequestTemplete =
                                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" +
                                "                                                                <soap:Envelope xmlns:soap=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:urn=\"urn:thesecretserver.com\">\n" +
                                "                                                                    <soap:Body>\n" +
                                "                                                                <urn:GetSymmetricKey>\n" +
                                "                                                                  <urn:guid>{0}</urn:guid>\n" +
                                "                                                                     <urn:publicKeyBlob >{1}</urn:publicKeyBlob>\n" +
                                "                                                                </urn:GetSymmetricKey>\n" +
                                "                                                              </soap:Body>\n" +
                                "                                                            </soap:Envelope>";

        /// <summary>
        /// Filled by UpdateSessionStatusResult; the reply is expected to contain a
        /// SessionStatusResultV2 element.
        /// </summary>
        private const string UpdateStatusV2RequestTemplete =
                                "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
                                "                                                            <soap:Envelope xmlns:soap=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:urn=\"urn:thesecretserver.com\">\n" +
                                "                                                               <soap:Header/>\n" +
                                "                                                               <soap:Body>\n" +
                                "                                                                 <urn:UpdateStatusV2 >\n" +
                                "                                                                  <urn:sessionKey>{0}</urn:sessionKey>\n" +
                                "                                                                </urn:UpdateStatusV2>\n" +
                                "                                                               </soap:Body>\n" +
                                "                                                            </soap:Envelope>";

        /// <summary>
        /// Filled by PostCurrentScreenshot: {1} and {2} are Base64 text of the IV and image bytes.
        /// </summary>
        private const string PostCurrentScreenshotTemplete =
                                "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
                                "                                                            <soap:Envelope xmlns:soap=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:urn=\"urn:thesecretserver.com\">\n" +
                                "                                                               <soap:Header/>\n" +
                                "                                                               <soap:Body>\n" +
                                "                                                                 <urn:PostCurrentScreenshot>\n" +
                                "                                                                  <urn:sessionGuid>{0}</urn:sessionGuid>\n" +
                                "                                                                  <urn:iv>{1}</urn:iv>\n" +
                                "                                                                  <urn:imageContents>{2}</urn:imageContents>\n" +
                                "                                                                </urn:PostCurrentScreenshot>\n" +
                                "                                                               </soap:Body>\n" +
                                "                                                            </soap:Envelope>";

        /// <summary>
        /// Filled by PostEncodedSegment: {3} and {4} receive the ticks and imageDifferential
        /// numbers formatted as decimal text.
        /// </summary>
        private const string PostEncodedSegmentTemplete =
                                "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
                                "                                                            <soap:Envelope xmlns:soap=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:urn=\"urn:thesecretserver.com\">\n" +
                                "                                                               <soap:Header/>\n" +
                                "                                                               <soap:Body>\n" +
                                "                                                                 <urn:PostEncodedSegment>\n" +
                                "                                                                    <urn:sessionGuid>{0}</urn:sessionGuid>\n" +
                                "                                                                      <urn:iv>{1}</urn:iv>\n" +
                                "                                                                      <urn:contents>{2}</urn:contents>\n" +
                                "                                                                      <urn:ticks>{3}</urn:ticks>\n" +
                                "                                                                      <urn:imageDifferential>{4}</urn:imageDifferential>\n" +
                                "                                                                </urn:PostEncodedSegment>\n" +
                                "                                                               </soap:Body>\n" +
                                "                                                            </soap:Envelope>";

        /// <summary>
        /// Filled by SessionRecordingComplete, with the session GUID as its only value.
        /// </summary>
        private const string SessionRecordingCompleteRequestTemplete =
                                "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
                                "                                                            <soap:Envelope xmlns:soap=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:urn=\"urn:thesecretserver.com\">\n" +
                                "                                                               <soap:Header/>\n" +
                                "                                                               <soap:Body>\n" +
                                "                                                                 <urn:SessionRecordingComplete >\n" +
                                "                                                                  <urn:sessionGuid>{0}</urn:sessionGuid>                                                                     \n" +
                                "                                                                </urn:SessionRecordingComplete >\n" +
                                "                                                               </soap:Body>\n" +
                                "                                                            </soap:Envelope>";

        #endregion

        #region private members

        /// <summary>
        /// Used only by ProcessException, so each failed operation is logged exactly once before it
        /// is rethrown.
        /// </summary>
        private readonly ILogger<SoapServiceClient> log;

        /// <summary>
        /// Shared by every operation; the BypassHttpsErrors setter disposes it and assigns a new
        /// instance, and Close disposes it without replacing it.
        /// </summary>
        private HttpClient httpClient;
        /// <summary>
        /// Non-null only while BypassHttpsErrors is true, because the false branch of the setter
        /// and the constructor create the client without a handler.
        /// </summary>
        private HttpClientHandler httpClientHandler;
        private bool bypassHttpsErrors;

        #endregion

        /// <summary>
        /// Starts with a client built without a custom handler, which matches the state
        /// BypassHttpsErrors=false would produce, although the backing field is already false and
        /// no setter runs.
        /// </summary>
        public SoapServiceClient(ILogger<SoapServiceClient> log)
        {
            this.log = log;
            this.httpClient = new CMHttpClientLight();
        }

        #region public members

        /// <summary>
        /// Read by CreateRequest each time a request is built, so a change affects only requests
        /// created after it.
        /// </summary>
        public string Url { get; set; }

        public bool BypassHttpsErrors
        {
            get { return bypassHttpsErrors; }
            // Both branches dispose the current client before its handler and then build a fresh
            // client. Assigning the property, even to the same value, therefore discards the
            // previous client, and it also brings back a usable client after Close.
            set
            {
                bypassHttpsErrors = value;
                if (bypassHttpsErrors)
                {
                    this.httpClient?.Dispose();
                    this.httpClientHandler?.Dispose();
                    this.httpClientHandler = new HttpClientHandler
                    {
                        ServerCertificateCustomValidationCallback = (httpRequestMessage, cert, cetChain, policyErrors) =>
                        {
                            // Uses exact equality, not a flag test. For example, None or
                            // RemoteCertificateChainErrors alone is accepted, but
                            // RemoteCertificateChainErrors combined with
                            // RemoteCertificateNameMismatch equals neither value and is rejected.
                            // RemoteCertificateNotAvailable is rejected as well.
                            return policyErrors == System.Net.Security.SslPolicyErrors.None || policyErrors == System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors;
                        }
                    };
                    // The new client is built on the handler that carries the callback above, so
                    // the relaxed check applies only to requests sent through this instance.
                    this.httpClient = new CMHttpClientLight(this.httpClientHandler);
                }
                else
                {
                    this.httpClient?.Dispose();
                    this.httpClientHandler?.Dispose();
                    // Cleared so that a later Close or setter call does not dispose a handler that
                    // is no longer attached to the current client.
                    this.httpClientHandler = null;
                    this.httpClient = new CMHttpClientLight();
                }
            }
        }
        #endregion

        #region Session methods
        /// <summary>
        /// Disposes the handler before the client and swallows any exception. The fields keep their
        /// disposed instances, so no further requests should be sent until BypassHttpsErrors is
        /// assigned again.
        /// </summary>
        public void Close()
        {
            try
            {
                httpClientHandler?.Dispose();
                httpClient?.Dispose();
            }
            catch { }
        }
        public void Dispose()
        {
            Close();
        }



        /// <summary>
        /// Sends the completion notice for one recording session and returns no data. Any
        /// non-success HTTP status becomes RequestInternalServerErrorException, whatever the actual
        /// code was.
        /// </summary>
        public async Task SessionRecordingComplete(Guid sessionGuid)
        {
            try
            {
                var requestContent = string.Format(SessionRecordingCompleteRequestTemplete, sessionGuid);

                var request = CreateRequest("SessionRecordingComplete", requestContent);
                var response = await httpClient.SendAsync(request).ConfigureAwait(false);

                if (!response.IsSuccessStatusCode)
                {
                    // Thrown inside the try block, so it is caught below and logged.
                    // ProcessException returns it unchanged because it is neither an
                    // HttpRequestException nor a cancellation.
                    throw new RequestInternalServerErrorException("Response has unsuccess status code. Check your request.");
                }

                var result = await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                throw ProcessException(ex);
            }
        }

        /// <summary>
        /// Asks for the current status of a session and returns the SessionStatusResultV2 element
        /// parsed from the reply.
        /// </summary>
        public async Task<SessionStatusResultV2> UpdateSessionStatusResult(string sessionKey)
        {
            try
            {
                var requestContent = string.Format(UpdateStatusV2RequestTemplete, sessionKey);
                var request = CreateRequest("UpdateStatusV2", requestContent);
                var response = await httpClient.SendAsync(request);
                if (!response.IsSuccessStatusCode)
                {
                    // A plain Exception with no message. ProcessException logs it and rethrows it
                    // as is, so callers cannot tell an HTTP status failure from a parse failure by
                    // type.
                    throw new Exception();
                }
                var responceContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                // Fails with a plain Exception if no element with this exact unprefixed name
                // appears in the reply.
                var result = ParseResponse<SessionStatusResultV2>(responceContent, "SessionStatusResultV2");
                return result;
            }
            catch (Exception ex)
            {
                throw ProcessException(ex);
            }
        }

        /// <summary>
        /// Ends a session identified by sessionId, which fills the sessionKey element of the
        /// template. The reply body is read but not inspected, so only the HTTP status decides
        /// success.
        /// </summary>
        public async Task EndSession(string sessionId)
        {
            try
            {
                var requestContent = string.Format(EndSessionRequestTemplete, sessionId);

                var request = CreateRequest("EndSession", requestContent);
                var response = await httpClient.SendAsync(request).ConfigureAwait(false);

                if (!response.IsSuccessStatusCode)
                {
                    throw new RequestInternalServerErrorException("Response has unsuccess status code. Check your request.");
                }

                var result = await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                throw ProcessException(ex);
            }
        }

        /// <summary>
        /// Sends one image with its IV as Base64 text. A 16-byte IV, for example, becomes 24 Base64
        /// characters ending in "==".
        /// </summary>
        public async Task PostCurrentScreenshot(Guid sessionGuid, byte[] iv, byte[] content)
        {
            try
            {
                // Convert.ToBase64String throws ArgumentNullException for a null array.
                // ProcessException passes that exception through after logging, so no request is
                // sent.
                var contentStr = Convert.ToBase64String(content);
                var ivStr = Convert.ToBase64String(iv);
                var requestContent = string.Format(PostCurrentScreenshotTemplete, sessionGuid, ivStr, contentStr);

                var request = CreateRequest("PostCurrentScreenshot", requestContent);
                var response = await httpClient.SendAsync(request).ConfigureAwait(false);

                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception();
                }

                var result = await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                throw ProcessException(ex);
            }
        }

        /// <summary>
        /// Sends one encoded segment, together with its IV, a ticks value and an imageDifferential
        /// flag or count, in a single POST. Success is judged only by the HTTP status.
        /// </summary>
        public async Task PostEncodedSegment(Guid sessionGuid, byte[] iv, byte[] content, long ticks, int imageDifferential)
        {
            try
            {
                var contentStr = Convert.ToBase64String(content);
                var ivStr = Convert.ToBase64String(iv);
                // The five arguments map to placeholders {0} to {4} in order, so reordering the
                // parameters here would put values into the wrong elements.
                var requestContent = string.Format(PostEncodedSegmentTemplete, sessionGuid, ivStr, contentStr, ticks, imageDifferential);

                var request = CreateRequest("PostEncodedSegment", requestContent);
                var response = await httpClient.SendAsync(request).ConfigureAwait(false);

                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception();
                }

                var result = await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                throw ProcessException(ex);
            }
        }
        #endregion Session methods

        #region aditional methods

        /// <summary>
        /// Requests the launcher arguments for a GUID and protocol version number, and returns the
        /// text deserialized from the GetLauncherArgumentsResponse element.
        /// </summary>
        public async Task<string> GetLauncherArguments(Guid guid, int version)
        {
            try
            {
                var requestContent = string.Format(GetLauncherArgumentsRequestTemplete, guid, version);

                var request = CreateRequest("GetLauncherArguments", requestContent);
                var response = await httpClient.SendAsync(request).ConfigureAwait(false);

                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception();
                }
                var responceContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                // Deserializes the whole matched element as a string, using the root name and
                // namespace that DeserializeResponse sets.
                var result = this.ParseResponse<string>(responceContent, "GetLauncherArgumentsResponse");

                return result;
            }
            catch (Exception ex)
            {
                throw ProcessException(ex);
            }
        }

        /// <summary>
        /// Sends a public key blob and returns the GetSymmetricKeyResult element parsed from the
        /// reply.
        /// </summary>
        public async Task<GetSymmetricKeyResult> GetGetSymmetricKey(Guid guid, byte[] publicKeyBlob)
        {
            try
            {
                // Base64FormattingOptions.None keeps the output on one line, with no breaks every
                // 76 characters. For example, a 148-byte blob becomes a single 200-character
                // string inside publicKeyBlob.
                var publicKeyBlobString = Convert.ToBase64String(publicKeyBlob, Base64FormattingOptions.None);
                var requestContent = string.Format(GetSymetricKeyRequestTemplete, guid, publicKeyBlobString);

                var request = CreateRequest("GetSymmetricKey", requestContent);
                var response = await httpClient.SendAsync(request).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception();
                }
                var responceContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                var result = ParseResponse<GetSymmetricKeyResult>(responceContent, "GetSymmetricKeyResult");
                return result;
            }
            catch (Exception ex)
            {
                throw ProcessException(ex);
            }
        }

        #endregion aditional methods
        #region Private methods

        /// <summary>
        /// Builds an unsent POST to Url whose SOAPAction header holds the bare operation name; for
        /// example, "EndSession" produces SOAPAction: EndSession. Each request object is new
        /// because an HttpRequestMessage can be sent only once.
        /// </summary>
        private HttpRequestMessage CreateRequest(string action, string body)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, Url);
            request.Headers.Accept.Clear();
            // Two parses of the same text are needed: the Accept collection takes the
            // quality-capable MediaTypeWithQualityHeaderValue, while Content-Type takes a plain
            // MediaTypeHeaderValue.
            MediaTypeWithQualityHeaderValue.TryParse("text/xml;charset=UTF-8", out var base64MediaTypeHeader);
            MediaTypeHeaderValue.TryParse("text/xml;charset=UTF-8", out var base64MediaTypeHeader2);
            request.Headers.Accept.Add(base64MediaTypeHeader);
            request.Headers.Add("SOAPAction", action);

            var content = new StringContent(body, Encoding.UTF8);
            // Replaces the default text/plain content type that StringContent sets, so the body is
            // labelled text/xml with charset UTF-8.
            content.Headers.ContentType = base64MediaTypeHeader2;

            request.Content = content;
            return request;
        }

        /// <summary>
        /// Streams through the reply and deserializes the first element, in document order, whose
        /// qualified Name equals elementName. XmlReader.Name includes any prefix, so an element
        /// written as ns:Result does not match "Result". If the reader reaches the end without a
        /// match, a plain Exception is thrown.
        /// </summary>
        public T ParseResponse<T>(string response, string elementName) where T : class
        {

            using (var stream = StreamFromString(response))
            {
                // Fragment conformance lets the reader accept input that is not a single
                // well-formed document. Skipping whitespace and comments means only element nodes
                // need to be considered in the switch.
                var settings = new XmlReaderSettings
                {
                    IgnoreWhitespace = true,
                    IgnoreComments = true,
                    ConformanceLevel = ConformanceLevel.Fragment
                };

                using (var subTree = XmlReader.Create(stream, settings))
                {
                    while (subTree.Read())
                    {
                        switch (subTree.NodeType)
                        {
                            case XmlNodeType.Element:
                                {
                                    switch (subTree.Name)
                                    {
                                        // The outer switch value is unused: this pattern guard
                                        // makes the case match only when the element's name equals
                                        // elementName. Any other element falls through to the
                                        // break, and reading continues into its children.
                                        case var _ when subTree.Name == elementName:
                                            {
                                                // The reader is positioned on the matching start
                                                // tag, so the serializer consumes that element and
                                                // its subtree. Returning here leaves the using
                                                // blocks, which dispose the reader and stream.
                                                return DeserializeResponse<T>(elementName, subTree);
                                            }
                                    }
                                    break;
                                }
                        }
                    }
                }
            }
            throw new Exception();
        }



        /// <summary>
        /// Builds a serializer for T whose root must have the given local name in the service's URN
        /// namespace. A mismatch in name or namespace, or malformed content, raises
        /// InvalidOperationException, which becomes a plain Exception.
        /// </summary>
        private T DeserializeResponse<T>(string tagName, XmlReader subTree) where T : class
        {
            var root = new XmlRootAttribute()
            {
                ElementName = tagName,
                Namespace = "urn:thesecretserver.com",
                IsNullable = true,
            };

            object obj = null;

            try
            {
                var ser = new XmlSerializer(typeof(T), root);
                obj = ser.Deserialize(subTree);
            }
            catch (InvalidOperationException)
            {
                throw new Exception();
            }

            // Returns the deserialized object cast to T; the cast yields null only if the
            // serializer returned null.
            return obj as T;
        }

        /// <summary>
        /// Encodes the text as UTF-8 into a new MemoryStream that the caller owns and must dispose.
        /// </summary>
        private Stream StreamFromString(string response)
        {
            var stream = new MemoryStream();
            byte[] bytes = Encoding.UTF8.GetBytes(response);
            stream.Write(bytes, 0, bytes.Length);
            // Rewinds the stream after writing; without this the reader would start at the end,
            // find no elements and make ParseResponse throw.
            stream.Position = 0;

            return stream;
        }

        /// <summary>
        /// Logs every exception and returns, without throwing, the exception the caller should
        /// throw. HttpRequestException becomes an SSL or a generic network error, any
        /// OperationCanceledException (including HttpClient's timeout cancellation) becomes a
        /// timeout error, and all other exceptions are returned unchanged.
        /// </summary>
        private Exception ProcessException(Exception ex)
        {
            Exception resultEx = null;
            log.LogError(ex, "SOAP ERROR");

            if (ex is HttpRequestException httpRequestException)
            {
                // When the helper reports an SSL failure, its message is carried into
                // RequestNetworkSslException, and the original exception is not attached.
                if (Utills.DetectSSLException(httpRequestException, out var sslErrorMessage))
                {
                    resultEx = (new RequestNetworkSslException(sslErrorMessage));
                }
                else
                {
                    // Wraps the original exception, so its details stay reachable from the network
                    // error.
                    resultEx = new RequestNetworkErrorException(ex);
                }
            }
            else if (ex is OperationCanceledException)
            {
                resultEx = new RequestNetworkTimeoutException();
            }
            else
            {
                resultEx = ex;
            }
            return resultEx;
        }


        #endregion Private methods

    }
}
