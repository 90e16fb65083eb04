/*
 * Sends requests through the inherited HttpClient to relative REST endpoints for secrets, folders
 * and user settings, sending JSON bodies and reading responses with Newtonsoft.Json. Most public
 * methods follow one path: send the request, pass a non-success response to
 * ProcessRequestErrorResponse, read the body and deserialize it into a model. Exceptions caught
 * inside a method's try block are replaced by whatever ProcessException returns, which is then
 * thrown. The methods share no state other than HttpClient. GetConnectionManagerSettings builds
 * one settings object from six sequential GetUserSetting calls and a GetTenantSettings call.
 */
using Dratanor.ConnectionManager.Common.Extensions;
using Dratanor.ConnectionManager.SecretServer.Models.SecretServer;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Dratanor.ConnectionManager.SecretServer.Clients
{
    internal partial class SecretServerClient : SecretServerClientBase<SecretServerClient>, ISecretServerClient
    {
        #region Secrets

        /// <summary>
        /// Posts the restriction arguments as a JSON body to the secret's restricted endpoint and
        /// deserializes the reply into a SecretSummary.
        /// </summary>
        public async Task<SecretSummary> GetSecretSummary(string secretId, SecretRestrictedArgs restrictSecret)
        {
            try
            {
                var content = new StringContent(JsonConvert.SerializeObject(restrictSecret), Encoding.UTF8, "application/json");

                var response = await HttpClient.PostAsync($"api/v1/secrets/{secretId}/restricted", content).ConfigureAwait(false);

                if (!response.IsSuccessStatusCode)
                {
                    await ProcessRequestErrorResponse(response, "Get Secret Error!").ConfigureAwait(false);
                }

                var stringResponse = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                var tokenResponse = JsonConvert.DeserializeObject<SecretSummary>(stringResponse);

                return tokenResponse;
            }
            catch (Exception e)
            {
                throw ProcessException(e);
            }
        }

        public async Task<SecretResponseCodeModel> CheckoutSecret(string secretId)
        {
            try
            {
                // Posts with no body; the secret id in the path is the only input.
                var response = await HttpClient.PostAsync($"api/v1/secrets/{secretId}/check-out", null).ConfigureAwait(false);

                if (!response.IsSuccessStatusCode)
                {
                    // An empty message is passed here, unlike the "Get Secret Error!" text used by
                    // the summary and extension calls.
                    await ProcessRequestErrorResponse(response, string.Empty).ConfigureAwait(false);
                    
                }

                var stringResponse = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                var checkoutResponse = JsonConvert.DeserializeObject<SecretResponseCodeModel>(stringResponse);

                return checkoutResponse;
            }
            catch (Exception e)
            {
                throw ProcessException(e);
            }
        }

        /// <summary>
        /// Posts the extension model as JSON to the check-out-extension endpoint and returns the
        /// deserialized reply.
        /// </summary>
        public async Task<SecretCheckOutExtensionResponse> SecretCheckOutExtension(string secretId, SecretCheckOutExtensionModel extendCheckout)
        {
            try
            {
                var content = new StringContent(JsonConvert.SerializeObject(extendCheckout), Encoding.UTF8, "application/json");

                var response = await HttpClient.PostAsync($"api/v1/secrets/{secretId}/check-out-extension", content).ConfigureAwait(true);

                if (!response.IsSuccessStatusCode)
                {
                    await ProcessRequestErrorResponse(response, "Get Secret Error!").ConfigureAwait(false);
                }

                var stringResponse = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                var checkoutExtensionResponse = JsonConvert.DeserializeObject<SecretCheckOutExtensionResponse>(stringResponse);

                return checkoutExtensionResponse;
            }
            catch (Exception e)
            {
                throw ProcessException(e);
            }
        }

        public async Task<IEnumerable<string>> GetFavoriteFolders()
        {
            try
            {
                // Asks for up to 1000 folders in a single page; any folders past that count are
                // not requested.
                var parentFoldersUrl = "api/folders?take=1000&parentId=-1&filter.IsFavorite=true";

               
                var deserializedFolderList = await GetFolderSummaries(parentFoldersUrl);

                // Filters again on the client, so only folders whose FavoriteFlag is true are
                // kept, and their ids are returned as strings.
                List<string> favoriteFolderIds = deserializedFolderList.Folders
                    .Where(folder => folder.FavoriteFlag == true)
                    .Select(folder => folder.Id.ToString())
                    .ToList();


                return favoriteFolderIds;
            }
            catch (Exception e)
            {
                throw ProcessException(e);
            }
        }

        public async Task<SecretDetailStateViewModel> GetSecretState(string secretId)
        {
            // The request is sent before the try block, so an exception from sending it reaches
            // the caller without passing through ProcessException.
            var response = await HttpClient.GetAsync($"api/v1/secrets/{secretId}/check-out-state").ConfigureAwait(false);
            StreamReader? reader = null;
            try
            {
                if (!response.IsSuccessStatusCode)
                {
                    await ProcessRequestErrorResponse(response, string.Empty).ConfigureAwait(false);
                }

                var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
                // Disposing the reader in the finally block also disposes the response stream it
                // wraps.
                reader = new StreamReader(stream);
                var stateResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<SecretDetailStateViewModel>(reader.ReadToEnd());

                return stateResponse;
            }
            catch (Exception e)
            {
                throw ProcessException(e);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Dispose();
                }
            }
        }

        public async Task<SecretModel> GetSecretFields(string secretId)
        {
            // The status code is not checked here, so an error response body is deserialized like
            // a normal one.
            var response = await HttpClient.GetAsync($"api/v1/secrets/{secretId}/stub").ConfigureAwait(false);

            StreamReader? reader = null;

            try
            {
                var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);

                reader = new StreamReader(stream);

                // Problems during deserialization are reported to HandleDeserializationError
                // through the settings' Error callback.
                var settings = new JsonSerializerSettings
                {
                    Error = HandleDeserializationError
                };

                var result = Newtonsoft.Json.JsonConvert.DeserializeObject<SecretModel>(reader.ReadToEnd(), settings);

                return result;
            }
            catch (Exception e)
            {
                throw ProcessException(e);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Dispose();
                }
            }
        }

        public async Task<byte[]> DownloadFile(string secretId, string fieldSlugName)
        {

            // These argument checks come before the try block, so their ArgumentExceptions are
            // thrown directly rather than through ProcessException.
            if(String.IsNullOrEmpty(secretId))
            {
                throw new ArgumentException("Secret Id cannot be null or empty");
            }

            if (string.IsNullOrEmpty(fieldSlugName))
            {
                throw new ArgumentException("Field Slugname cannot be null or empty");
            }

            try
            {
                var requestUrl = $"api/v1/secrets/{secretId}/fields/{fieldSlugName}";

                var response = await HttpClient.GetAsync(requestUrl).ConfigureAwait(false);

                if (!response.IsSuccessStatusCode)
                {
                    await ProcessRequestErrorResponse(response, "").ConfigureAwait(false);
                }

                // Returns the raw response bytes without decoding, so the field content reaches
                // the caller unchanged.
                var fileResponseByteArray = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);


                return fileResponseByteArray;
            }
            catch (Exception e)
            {
                throw ProcessException(e);
            }
        }
        #endregion

        #region Folders

        /// <summary>
        /// Reads the current folder summary, sets its favorite flag, posts the whole summary back
        /// and returns the flag with the favorite folder ids from the reply.
        /// </summary>
        public async Task<Tuple<bool, IEnumerable<string>>> FavoriteFolder(string folderId, bool isFavorite)
        {
            try
            {
                // The URL addresses the single folder; it is used for the post, while
                // GetFolderSummary receives only the id.
                var parentFoldersUrl = $"api/folders/{folderId}";

                FolderSummary folder = await GetFolderSummary(folderId);
                folder.FavoriteFlag = isFavorite;

                var deserializedFolderList = await PostFolderSummary(parentFoldersUrl, folder);

                List<string> favoriteFolderIds = deserializedFolderList.Folders
                    .Where(folder => folder.FavoriteFlag == true)
                    .Select(folder => folder.Id.ToString())
                    .ToList();


                // The first item is the flag set on the local summary, so it always equals
                // isFavorite and is not read back from the server reply.
                return new Tuple<bool, IEnumerable<string>>(folder.FavoriteFlag,favoriteFolderIds);
            }
            catch (Exception e)
            {
                throw ProcessException(e);
            }
        }

        #endregion

        #region Settings

        public async Task<ConnectionManagerSettingsResponse> GetConnectionManagerSettings()
        {
            try
            {
                // The six settings are fetched one after another, each awaited before the next
                // request starts.
                var desktopStartSettingResponse = await GetUserSetting(ConnectionManagerUserSettingCode.DesktopStart);
                var desktopClientTypeSettingResponse = await GetUserSetting(ConnectionManagerUserSettingCode.DesktopClientType);
                var tunnelEnabledSettingResponse = await GetUserSetting(ConnectionManagerUserSettingCode.TunnelEnabled);
                var isShowPasswordsSettingResponse = await GetUserSetting(ConnectionManagerUserSettingCode.IsShowPassword);
                var licenceIsValidSettingResponse = await GetUserSetting(ConnectionManagerUserSettingCode.LicenceIsValid);
                var experimentalBorderThemeSettingResponse = await GetUserSetting(ConnectionManagerUserSettingCode.ExperimentalBorderTheme);
                
                var tenantSettingsResponse = await GetTenantSettings();
                // Falls back to "/" when the tenant response, its settings, the domain path entry
                // or its value is null.
                var tenantDomainPathResponse = tenantSettingsResponse?.settings?.tenantDomainPath?.value ?? "/";

                // Each user setting result is dereferenced without a null check; a null result
                // throws a NullReferenceException, which the catch passes to ProcessException.
                var settingsResponse = new ConnectionManagerSettingsResponse
                {
                    DesktopStart = desktopStartSettingResponse.SettingValue,
                    DesktopClientType = desktopClientTypeSettingResponse.SettingValue,
                    TunnelEnabled = tunnelEnabledSettingResponse.SettingValue,
                    IsShowPassword = isShowPasswordsSettingResponse.SettingValue,
                    LicenceIsValid = licenceIsValidSettingResponse.SettingValue,
                    ExperimentalBorderTheme = experimentalBorderThemeSettingResponse.SettingValue,
                    TenantDomainPath = tenantDomainPathResponse
                };
                return settingsResponse;
            }
            catch (Exception e)
            {
                throw ProcessException(e);
            }
        }

        /// <summary>
        /// Fetches one setting by code and deserializes the body without checking the status code;
        /// as in GetSecretState, the request is sent outside the try block.
        /// </summary>
        private async Task<UserSetting> GetUserSetting(string settingCode)
        {
            var response = await HttpClient.GetAsync($"api/v1/usersettings/{settingCode}").ConfigureAwait(false);
            StreamReader? reader = null;
            try
            {
                var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
                reader = new StreamReader(stream);
                var settingsResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<UserSetting>(reader.ReadToEnd());

                return settingsResponse;
            }
            catch (Exception e)
            {
                throw ProcessException(e);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Dispose();
                }
            }
        }

        /// <summary>
        /// Wraps the new value in an UpdatedSetting body and sends it with PUT to the endpoint
        /// named by the setting code's string form.
        /// </summary>
        private async Task<UserSetting> SetUserSetting(SetUserSetting request)
        {
            try
            {
                var updatedSetting = new UpdatedSetting { value = request.Value };

                var json = JsonConvert.SerializeObject(updatedSetting);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                var response = await HttpClient.PutAsync($"api/v1/usersettings/{request.SettingCode.ToString()}", content).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    await ProcessRequestErrorResponse(response, "Set User Setting Error!").ConfigureAwait(false);
                }

                var stringResponse = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                var userSettingResponse = JsonConvert.DeserializeObject<UserSetting>(stringResponse);

                return userSettingResponse;
            }
            catch (Exception e)
            {
                throw ProcessException(e);
            }
        }

        /// <summary>
        /// Delegates to GetAccessToken on HttpClient and does no request of its own.
        /// </summary>
        public string GetAccessToken()
        {
            return HttpClient.GetAccessToken();
        }

        /// <summary>
        /// Holds a code and message pair; the lowercase property names are matched against JSON
        /// keys when deserialized.
        /// </summary>
        internal class UndocumentedSecretResponse
        {
            public UndocumentedSecretResponse()
            {
            }

            public string code { get; set; }
            public string message { get; set; }
        }

        #endregion
    }
}
