/*
 * Wraps REST calls to a secret server in async methods that share the inherited HttpClient and the
 * ItemsBatchSize page size. Each method builds its URL from the SecretServerRestEndpoints
 * constants and sends the request. Non-success responses go to ProcessRequestErrorResponse, and
 * bodies are deserialized with Newtonsoft.Json. Any exception caught in a method is passed to
 * ProcessException, and the exception it returns is thrown. The secret read and checkout methods
 * turn an HTTP 400, or an error array in the body, into a returned BadRequestResponse instead of
 * an exception. The two list methods page with skip and take until the server reports no further
 * data.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.SecretServer.Models;
using Dratanor.ConnectionManager.SecretServer.Models.SecretServer;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net;
using System.Linq;
using Dratanor.ConnectionManager.Common.Network;

namespace Dratanor.ConnectionManager.SecretServer.Clients
{
    internal partial class SecretServerClient : SecretServerClientBase<SecretServerClient>, ISecretServerClient
    {
        /// <summary>
        /// Generic GET for any JSON-shaped result. If ProcessRequestErrorResponse returns without
        /// throwing, the body is still read and deserialized as T.
        /// </summary>
        public async Task<T> SendGetRequestAsync<T>(string url)
        {
            try
            {   
                var response = await HttpClient.GetAsync(url).ConfigureAwait(false);

                if (!response.IsSuccessStatusCode)
                {
                    await ProcessRequestErrorResponse(response, "").ConfigureAwait(false);
                }

                var contentStr = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                return JsonConvert.DeserializeObject<T>(contentStr);
            }
            catch (Exception ex)
            {
                throw ProcessException(ex);
            }
        }

        /// <summary>
        /// Gathers every access record for a secret, one page per request. For example, with a
        /// batch size of 50 the requests use skip=0, then 50, then 100, and so on, until a page
        /// reports no next page.
        /// </summary>
        public async Task<IEnumerable<SecretAccessModel>> GetSecretAccessCollection(string secretId)
        {
            var result = new List<SecretAccessModel>();
            var pagingOfSecretAccessModel = default(PagingOfSecretAccessModel);
            var skip = 0;
            try
            {
                do
                {
                    // The secret id goes straight after the endpoint path, and the paging values
                    // go in the query string.
                    var response = await HttpClient.GetAsync($"{SecretServerRestEndpoints.GetSecretAccessCollection}{secretId}?skip={skip}&take={ItemsBatchSize}").ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                    {
                        await ProcessRequestErrorResponse(response, "").ConfigureAwait(false);
                    }

                    var contentStr = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    pagingOfSecretAccessModel = JsonConvert.DeserializeObject<PagingOfSecretAccessModel>(contentStr);
                    // A page with null Records adds nothing, but paging still continues or stops
                    // according to HasNext.
                    if (pagingOfSecretAccessModel.Records != null)
                        result.AddRange(pagingOfSecretAccessModel.Records);
                    // The loop continues only while HasNext equals true, so a false or absent flag
                    // ends paging after the current page.
                    skip += ItemsBatchSize;
                    response = null;
                }
                while (pagingOfSecretAccessModel.HasNext == true);
            }
            catch (Exception ex)
            {
                throw ProcessException(ex);
            }

            return result;
        }

        /// <summary>
        /// Returns a pair: the secret and null on success, or null and an error description when
        /// the server rejects the request.
        /// </summary>
        public async Task<Tuple<SecretModel,BadRequestResponse>> GetSecret(string secretId)
        {
            // This check runs before the try block, so the ArgumentException reaches the caller
            // directly rather than through ProcessException.
            if (string.IsNullOrEmpty(secretId))
            {
                throw new ArgumentException("Secret id is null");
            }

            try
            {   
                var response = await HttpClient.GetAsync($"{SecretServerRestEndpoints.GetSecret}{secretId}").ConfigureAwait(false);

                if (!response.IsSuccessStatusCode)
                {
                    // A 400 response is turned into data the caller can inspect; other failure
                    // codes go to the shared error handler.
                    if(response.StatusCode == HttpStatusCode.BadRequest)
                    {
                        var badString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        var badRequestResponse = JsonConvert.DeserializeObject<BadRequestResponse>(badString);
                        return new Tuple<SecretModel, BadRequestResponse>(null,badRequestResponse);
                    }
                    else
                        await ProcessRequestErrorResponse(response, "").ConfigureAwait(false);
                }

                var contentStr = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                // If the body does not deserialize as a SecretModel, it is read as an array of
                // code/message objects. The first element becomes the error, with its number
                // converted to a string: [{"code":5,"message":"x"}] gives ErrorCode "5". If that
                // parse also fails, or the array is empty, the exception falls to the outer catch.
                try
                {
                    return new Tuple<SecretModel, BadRequestResponse>(JsonConvert.DeserializeObject<SecretModel>(contentStr), null);
                }
                catch
                {
                    //Some servers return an incorrect response from the api (array with single item)
                    var undocumentedSecretResponse = JsonConvert.DeserializeObject<UndocumentedSecretResponse[]>(contentStr);
                    var badRequestResponse = new BadRequestResponse() { ErrorCode = undocumentedSecretResponse[0].code.ToString(), Message = undocumentedSecretResponse[0].message };
                    return new Tuple<SecretModel, BadRequestResponse>(null, badRequestResponse);
                }                
            }
            catch (Exception ex)
            {
                throw ProcessException(ex);
            }
        }

        /// <summary>
        /// Serializes the restriction arguments as UTF-8 JSON and POSTs them to the secret URL
        /// followed by the restricted postfix. The result is handled the same way as in GetSecret,
        /// but the id is not checked first.
        /// </summary>
        public async Task<Tuple<SecretModel, BadRequestResponse>> CheckoutSecret(SecretRestrictedArgs restrictSecret, string secretId)
        {
            try
            {
                var content = new StringContent(JsonConvert.SerializeObject(restrictSecret), Encoding.UTF8, "application/json");
                
                var response = await HttpClient.PostAsync($"{SecretServerRestEndpoints.GetSecret}{secretId}{SecretServerRestEndpoints.RestrictedPostfix}", content).ConfigureAwait(false);

                if (!response.IsSuccessStatusCode)
                {
                    if (response.StatusCode == HttpStatusCode.BadRequest)
                    {
                        var badString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        var badRequestResponse = JsonConvert.DeserializeObject<BadRequestResponse>(badString);
                        return new Tuple<SecretModel, BadRequestResponse>(null, badRequestResponse);
                    }
                    else
                        await ProcessRequestErrorResponse(response, "").ConfigureAwait(false);
                }

                var contentStr = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                try
                {
                    return new Tuple<SecretModel, BadRequestResponse>(JsonConvert.DeserializeObject<SecretModel>(contentStr), null);
                }
                catch
                {
                    //Some servers return an incorrect response from the api (array with single item)
                    var undocumentedSecretResponse = JsonConvert.DeserializeObject<UndocumentedSecretResponse[]>(contentStr);
                    // Same single-item error array fallback as GetSecret: only the first element
                    // is used.
                    var badRequestResponse = new BadRequestResponse() { ErrorCode = undocumentedSecretResponse[0].code.ToString(), Message = undocumentedSecretResponse[0].message };
                    return new Tuple<SecretModel, BadRequestResponse>(null, badRequestResponse);
                }
            }
            catch (Exception ex)
            {
                throw ProcessException(ex);
            }
        }

        /// <summary>
        /// Collects SSH key list entries page by page. Unlike the access collection, paging stops
        /// when a page deserializes to null or to an empty list, not on a next-page flag.
        /// </summary>
        public async Task<List<CategorizedListSummary>> GetSshKey(string secretId, string fieldSlugName)
        {
            var result = new List<CategorizedListSummary>();
            var listModel = default(List<CategorizedListSummary>);
            var skip = 0;
            try
            {
                do
                {
                    var response = await HttpClient.GetAsync($"{SecretServerRestEndpoints.GetSshKey}?secretId={secretId}&fieldSlugName={fieldSlugName}&skip={skip}&take={ItemsBatchSize}").ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                    {
                        await ProcessRequestErrorResponse(response);
                    }

                    var contentStr = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    listModel = JsonConvert.DeserializeObject<List<CategorizedListSummary>>(contentStr);
                    if (listModel != null)
                        result.AddRange(listModel);
                    skip += ItemsBatchSize;
                    // Each page's response is disposed once its body has been read, before the
                    // next request is sent.
                    response.Dispose();
                    response = null;                    
                }
                while (listModel != null && listModel.Any());
            }
            catch (Exception ex)
            {
                throw ProcessException(ex);
            }

            return result;
        }

        /// <summary>
        /// Shape of one element in the error array that some servers return. Newtonsoft binds JSON
        /// property names case-insensitively by default, so lowercase or capitalized keys both fill
        /// these properties.
        /// </summary>
        private class UndocumentedSecretResponse
        {
            public int code { get; set; }
            public string message { get; set; }            
        }
    }
}
