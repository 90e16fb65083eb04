/*
 * Fetches secrets, secret templates and secret summaries from the Secret Server REST API through
 * the HttpClient property and deserializes the JSON bodies with Newtonsoft.Json. Most methods send
 * a GET, pass a non-success response to ProcessRequestErrorResponse, deserialize the body, and
 * rethrow the exception that ProcessException returns for any failure. The list methods page
 * differently: templates by comparing a running count with a reported total, folder contents by
 * the server's HasNext flag, and GetEntitiesPaged fetches one caller-chosen page.
 */
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.SecretServer.Models;
using Dratanor.ConnectionManager.SecretServer.Exceptions;
using Dratanor.ConnectionManager.SecretServer.Models.SecretServer;
using MvvmCross.Logging;
using Newtonsoft.Json;
using Dratanor.ConnectionManager.SecretServer.Extensions;

namespace Dratanor.ConnectionManager.SecretServer.Clients
{
	internal partial class SecretServerClient : SecretServerClientBase<SecretServerClient>, ISecretServerClient
	{
		public async Task<SecretMfaChallengeResponce> GetChallengeAsync(string secretId)
		{
			try
			{
				var response = await HttpClient.GetAsync($"/api/v1/secrets/{secretId}").ConfigureAwait(false);

				// The status code is not checked, so whatever body comes back is deserialized as a
				// challenge response.
				var retVal = JsonConvert.DeserializeObject<SecretMfaChallengeResponce>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));

				return retVal;
			}
			catch (Exception ex)
			{
				throw ProcessException(ex);
			}
		}

		public async Task<SecretInternalResponse> GetSecretAsync(string secretId)
		{
			try
			{
				if (string.IsNullOrEmpty(secretId))
				{
					// This is thrown inside the try, so it also passes through ProcessException.
					throw new ArgumentException(nameof(secretId));
				}

				var response = await HttpClient.GetAsync($"/api/v1/secrets/{secretId}").ConfigureAwait(false);

				if (!response.IsSuccessStatusCode)
				{
					await ProcessRequestErrorResponse(response).ConfigureAwait(false);
				}

				var retVal = JsonConvert.DeserializeObject<SecretInternalResponse>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));

				return retVal;
			}
			catch (Exception ex)
			{
				throw ProcessException(ex);
			}
		}

		public async Task<SecretDetailStateViewModel> GetSecretDetailAsync(string secretId)
		{
			try
			{
				var response = await HttpClient.GetAsync($"/api/v1/secrets/{secretId}?getEditableFields=true").ConfigureAwait(false);

				if (!response.IsSuccessStatusCode)
				{
					await ProcessRequestErrorResponse(response).ConfigureAwait(false);
				}

				// Missing members and nulls are skipped, and every deserialization error is marked
				// handled, so a malformed field is left unset instead of failing the whole detail.
				var options = new JsonSerializerSettings
				{
					MissingMemberHandling = MissingMemberHandling.Ignore,
					NullValueHandling = NullValueHandling.Ignore,
					Error = static (_, err) => { err.ErrorContext.Handled = true; }
				};
				var retVal = JsonConvert.DeserializeObject<SecretDetailStateViewModel>(await response.Content.ReadAsStringAsync().ConfigureAwait(false), options);

				return retVal;
			}
			catch (Exception ex)
			{
				throw ProcessException(ex);
			}
		}

		public async Task<IEnumerable<SecretTemplateRecord>> GetTemplatesAsync()
		{
			try
			{
				var retVal = new List<SecretTemplateRecord>();
				SecretTemplateResponse newApiData = null;
				var query = string.Empty;
				do
				{
					// The newer endpoint pages by 100 with skip set to the records gathered so
					// far; the older endpoint returns the full list in one call.
					query = IsNewVersionTemplatesMethodAllowed
						? $"/api/v1/secret-templates?take=100&skip={retVal.Count}"
						: "/SecretTemplates/GetTemplatesList";
					var resp = await HttpClient.GetAsync(query).ConfigureAwait(false);

					if (!resp.IsSuccessStatusCode)
					{
						await ProcessRequestErrorResponse(resp).ConfigureAwait(false);
					}

					var respString = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
					if (IsNewVersionTemplatesMethodAllowed)
					{
						newApiData = JsonConvert.DeserializeObject<SecretTemplateResponse>(respString);
						retVal.AddRange(newApiData.records);
					}
					else
					{
						var temp = JsonConvert.DeserializeObject<SecretTemplateRecord[]>(respString);
						retVal.AddRange(temp);
					}
				}
				while (IsNewVersionTemplatesMethodAllowed && retVal.Count < newApiData?.total);

				return retVal;
			}
			catch (Exception ex)
			{
				throw ProcessException(ex);
			}
		}

		public async Task<IEnumerable<SecretSummary>> GetEntitiesForParent(string parentId)
		{
			try
			{
				var retVal = new List<SecretSummary>();
				var skip = 0;
				PagingOfSecretSummary data = null;
				do
				{
					var query = $"/api/v1/secrets/lookup/search?fieldName=FolderId&includeInactive=false&take={ItemsBatchSize}&skip={skip}&filter.searchField=folderId&filter.searchText={parentId}";
					var res = await HttpClient.GetAsync(query).ConfigureAwait(false);

					if (!res.IsSuccessStatusCode)
					{
						await ProcessRequestErrorResponse(res).ConfigureAwait(false);
					}

					var outData = await res.Content.ReadAsStringAsync().ConfigureAwait(false);
					data = JsonConvert.DeserializeObject<PagingOfSecretSummary>(outData);
					retVal.AddRange(data.Records);
					// The offset advances by a fixed ItemsBatchSize whatever the page returned;
					// with 50 the skips run 0, 50, 100.
					skip += ItemsBatchSize;
				}
				while (data.HasNext == true);

				return retVal;
			}
			catch (Exception ex)
			{
				throw ProcessException(ex);
			}
		}

		public async Task<Tuple<List<SecretSummary>, int>> GetEntitiesPaged(GetEntitiesRequest request, int skip, int take)
		{
			try
			{
				var secrets = new List<SecretSummary>();

				var res = await HttpClient.GetAsync($"/api/v1/secrets/lookup?paging.take={take}&paging.skip={skip}&filter.includeRestricted=false&filter.includeDeleted=false").ConfigureAwait(false);

				if (!res.IsSuccessStatusCode)
				{
					await ProcessRequestErrorResponse(res).ConfigureAwait(false);
				}

				var outData = await res.Content.ReadAsStringAsync().ConfigureAwait(false);
				var secretsResponse = JsonConvert.DeserializeObject<PagingOfSecretSummary>(outData);

				secrets.AddRange(secretsResponse.Records);
				// The response must carry a total; a null Total makes .Value throw, and
				// ProcessException then handles it.
				return new Tuple<List<SecretSummary>, int>(secrets, secretsResponse.Total.Value);
			}
			catch (Exception ex)
			{
				throw ProcessException(ex);
			}
		}
	}
}
