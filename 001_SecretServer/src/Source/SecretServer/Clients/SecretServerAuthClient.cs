/*
 * Gets OAuth2 tokens from Secret Server by posting form-encoded data to the token endpoint and
 * deserializing the JSON reply into a TokenResponse. Both methods follow the same path: build the
 * form, post it through HttpClient, pass a non-success response to ProcessTokenErrorResponse, and
 * wrap any exception with ProcessException.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.SecretServer.Models.SecretServer;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Dratanor.ConnectionManager.SecretServer.Clients
{
  internal class SecretServerAuthClient :
    SecretServerClientBase<SecretServerAuthClient>, ISecretServerAuthClient
  {
    /// <summary>
    /// Relative path, so HttpClient needs a BaseAddress to resolve it.
    /// </summary>
    private const string AuthUrl = "oauth2/token";
    public const string HttpHeaderUserAgent = "application/json";

    public SecretServerAuthClient(ILoggerFactory logProvider)
    {
      // Stores the logger in the inherited log field, categorised under this type.
      log = logProvider.CreateLogger<SecretServerAuthClient>();
    }

    public async Task<TokenResponse> CreateAccessToken(string user, string password)
    {
      try
      {
        // OAuth2 password grant; FormUrlEncodedContent escapes special characters in the user name
        // and password.
        var formContent = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>
        {
          new KeyValuePair<string, string>("username", user),
          new KeyValuePair<string, string>("password", password),
          new KeyValuePair<string, string>("grant_type", "password")
        });

        var response = await HttpClient.PostAsync(AuthUrl, formContent).ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
        {
          await ProcessTokenErrorResponse(response).ConfigureAwait(false);
        }

        return JsonConvert.DeserializeObject<TokenResponse>(
          await response.Content.ReadAsStringAsync().ConfigureAwait(false));
      }
      catch (Exception ex)
      {
        // Throws whatever ProcessException returns instead of rethrowing ex, so the stack trace
        // starts here.
        throw ProcessException(ex);
      }
    }

    public async Task<TokenResponse> CreateAccessTokenUsingRefreshToken(string refreshToken)
    {
      try
      {
        // Refresh grant sends only the refresh token, with no user credentials.
        var formContent = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>
        {
          new KeyValuePair<string, string>("refresh_token", refreshToken),
          new KeyValuePair<string, string>("grant_type", "refresh_token"),
        });

        var response = await HttpClient.PostAsync(AuthUrl, formContent).ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
        {
          await ProcessTokenErrorResponse(response).ConfigureAwait(false);
        }

        return JsonConvert.DeserializeObject<TokenResponse>(
          await response.Content.ReadAsStringAsync().ConfigureAwait(false));
      }
      catch (Exception ex)
      {
        throw ProcessException(ex);
      }
    }
  }
}
