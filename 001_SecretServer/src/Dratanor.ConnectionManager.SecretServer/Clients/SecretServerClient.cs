/*
 * Fetches secret data from a Secret Server REST API over HTTP and turns the JSON replies into
 * model objects with Newtonsoft.Json. Each request builds its URL from the shared constants plus
 * the secret id and sends a GET through the inherited HttpClient. Unsuccessful status codes go to
 * ProcessRequestErrorResponse, and caught exceptions are passed to ProcessException, whose result
 * is thrown. The categorized list is read page by page. AD site selection chooses between a
 * current and an older response shape based on GetSecretLaunchersMethodVersion, and can fall back
 * from one shape to the other.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Controls.PasswordEntryBox.UI;
using Dratanor.ConnectionManager.Common.Ioc;
using Dratanor.ConnectionManager.SecretServer.Contracts;
using Dratanor.ConnectionManager.SecretServer.Contracts.Constants;
using Dratanor.ConnectionManager.SecretServer.Exceptions;
using Dratanor.ConnectionManager.SecretServer.Models.Settings;
using Dratanor.ConnectionManager.SecretServer.Models.SecretServer;
using Dratanor.ConnectionManager.WebPasswords.Common.Entities.ConnectionPopups;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace Dratanor.ConnectionManager.SecretServer.Clients
{
  internal partial class SecretServerClient : SecretServerClientBase<SecretServerClient>, ISecretServerClient
  {
    private SecretModel _secretModelCache = null;

    /// <summary>
    /// Passes SecretModel as the type argument to the generic GetSecretInternal overload.
    /// </summary>
    public Task<SecretModel> GetSecretInternal(string secretId)
    {
      return GetSecretInternal<SecretModel>(secretId);
    }

    public async Task<List<CategorizedListSummary>> GetSecretCategoriesListInternal(string secretId, string fieldSlugName)
    { 
      // Both arguments are checked before the try block, so an empty or null value throws a plain
      // ArgumentException that is not passed through ProcessException.
      if (string.IsNullOrEmpty(secretId))
        throw new ArgumentException($"{nameof(secretId)} can't be empty");

      if (string.IsNullOrEmpty(fieldSlugName))
        throw new ArgumentException($"{nameof(fieldSlugName)} can't be empty");

      var output = new List<CategorizedListSummary>();

      try
      {
        PagingOfCategorizedListSummary page;
        // skip starts at zero and grows by ItemsBatchSize after every request. With a batch size
        // of 50, the requests use skip=0, 50, 100 and so on, until a page's HasNext is not true.
        int skip = 0;

        do
        {
          var url = $"{SecretServerRequestUrls.SECRET_INTERNAL}/{secretId}/fields/{fieldSlugName}/internal-ad-upn-list?skip={skip}&take={ItemsBatchSize}";

          var response = await HttpClient.GetAsync(url).ConfigureAwait(false);

          if (!response.IsSuccessStatusCode)
          {
            await ProcessRequestErrorResponse(response).ConfigureAwait(false);
          }

          var responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

          page = JsonConvert.DeserializeObject<PagingOfCategorizedListSummary>(responseString);

          // A page whose Records is null adds nothing, but skip still advances and paging
          // continues if HasNext is true.
          if (page.Records != null)
            output.AddRange(page.Records);

          skip += ItemsBatchSize;

        } while (page.HasNext == true);
      }
      catch (Exception e)
      {
        // Failures inside the loop are all converted by ProcessException, including HTTP errors,
        // deserialization errors and a null page.
        throw ProcessException(e);
      }

      return output;
    }

    public async Task<Models.SecretServer.SecretModel> GetSecret(string secretId)
    {
      try
      {
        var response = await HttpClient.GetAsync(SecretServerRequestUrls.GET_SECRET + secretId).ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
        {
          await ProcessRequestErrorResponse(response).ConfigureAwait(false);
        }

        // Unknown JSON members and null values are ignored. The Error handler marks every
        // deserialization error as handled, so a field that fails to convert is skipped and the
        // rest of the secret still loads.
        var jsonSerializerSettings = new JsonSerializerSettings();
        jsonSerializerSettings.MissingMemberHandling = MissingMemberHandling.Ignore;
        jsonSerializerSettings.NullValueHandling = NullValueHandling.Ignore;
        jsonSerializerSettings.Error = (object serializer, ErrorEventArgs err) =>
        {
          err.ErrorContext.Handled = true;
        };

        var responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        var result = JsonConvert.DeserializeObject<Models.SecretServer.SecretModel>(responseString, jsonSerializerSettings);

        return result;
      }
      catch (Exception e)
      {
        throw ProcessException(e);
      }
    }

    public async Task<IEnumerable<Models.SecretServer.SiteSelection>> GetSecretSiteSelection(string secretId, string launcherId)
    {
      if (string.IsNullOrEmpty(secretId))
        throw new ArgumentException($"{nameof(secretId)} can't be empty");

      // With V3, the current response shape is tried first, and any exception from that attempt
      // falls back to the older shape. V2 uses only the older shape.
      if (GetSecretLaunchersMethodVersion == GetSecretLaunchersMethodVersions.V3)
      {
        try
        {
          return (await GetSecretInternalAdSitesInternal<SecretLauncherAdSiteResponse>(secretId, launcherId).ConfigureAwait(false))?.siteSelection;
        }
        catch
        {
          return (await GetSecretInternalAdSitesInternal<SecretLauncherAdSiteOldResponse>(secretId, launcherId).ConfigureAwait(false))?.siteSelection;
        }
      }
      else if (GetSecretLaunchersMethodVersion == GetSecretLaunchersMethodVersions.V2)
      {
        return (await GetSecretInternalAdSitesInternal<SecretLauncherAdSiteOldResponse>(secretId, launcherId).ConfigureAwait(false))?.siteSelection;
      }
      else
      {
        // With any other version, both shapes are tried with showException set to false, so a
        // failure yields null instead of an exception. The current shape is tried first, and null
        // is returned if both attempts fail.
        var adVersionResult = (await GetSecretInternalAdSitesInternal<SecretLauncherAdSiteResponse>(secretId, launcherId, false).ConfigureAwait(false));

        if (adVersionResult != null)
          return adVersionResult?.siteSelection;
        else
        {
          var oldVersionResult = (await GetSecretInternalAdSitesInternal<SecretLauncherAdSiteOldResponse>(secretId, launcherId, false).ConfigureAwait(false));
          if (oldVersionResult != null)
            return oldVersionResult?.siteSelection;
          else
            return null;
        }
      }
    }

    /// <summary>
    /// When showException is true, errors are rethrown through ProcessException. When it is false,
    /// errors are swallowed and null is returned, which callers read as "try the other shape".
    /// </summary>
    private async Task<T> GetSecretInternalAdSitesInternal<T>(string secretId, string launcherId, bool showException = true) where T : class
    {
      try
      {
        var response = await HttpClient.GetAsync(SecretServerRequestUrls.SECRET_INTERNAL + secretId + SecretServerRequestUrls.SECRET_INTERNAL_AD_SITES + launcherId).ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
        {
          await ProcessRequestErrorResponse(response).ConfigureAwait(false);
        }

        var responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

        return JsonConvert.DeserializeObject<T>(responseString);
      }
      catch (Exception e)
      {
        if(showException)
          throw ProcessException(e);

        return null;
      }
    }

    public async Task<SecretInternalResponse> GetSecretInternalOldAdSitesInternal(string secretId)
    {
      try
      {
        // The URL is the internal secret path plus the id, with no AD-sites suffix, and the reply
        // is deserialized into SecretInternalResponse.
        var response = await HttpClient.GetAsync(SecretServerRequestUrls.SECRET_INTERNAL + secretId).ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
        {
          await ProcessRequestErrorResponse(response).ConfigureAwait(false);
        }

        var jsonSerializerSettings = new JsonSerializerSettings();
        jsonSerializerSettings.MissingMemberHandling = MissingMemberHandling.Ignore;

        var responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

        return JsonConvert.DeserializeObject<SecretInternalResponse>(responseString);
      }
      catch (Exception e)
      {
        throw ProcessException(e);
      }
    }
  }
}
