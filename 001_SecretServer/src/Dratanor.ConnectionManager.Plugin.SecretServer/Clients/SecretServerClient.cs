/*
 * Handles a Secret Server user's settings over HTTP: favorite folders and secrets, the Connection
 * Manager configuration, the current user's data and the ticket systems. Favorite folders are kept
 * as a JSON array of folder numbers in one user setting, so changing one reads it with
 * GetUserSetting, edits it, then writes the whole array back with SetUserSetting. Each other call
 * sends one request and passes any non-success response to ProcessRequestErrorResponse. It then
 * deserializes the body with Newtonsoft.Json. Every method except GetFolderFavoriteStatus rethrows
 * failures through ProcessException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.SecretServer.Models.SecretServer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dratanor.ConnectionManager.SecretServer.Clients
{
    internal partial class SecretServerClient : SecretServerClientBase<SecretServerClient>, ISecretServerClient
    {

		#region Settings

		/// <summary>
		/// Change the favorite status of a folder
		/// </summary>
		/// <param name="isFavorite">The new setting value</param>
		/// <param name="folderId">The folder id</param>
		public async Task<Tuple<bool, IEnumerable<string>>> ChangeFolderFavoriteStatus(bool isFavorite, string folderId)
		{
			try
			{
				// A non-numeric folderId makes int.Parse throw, and the catch below passes that
				// through ProcessException.
				int folderNumber = int.Parse(folderId);

				var result = await this.GetUserSetting(Constants.Settings.FavoriteFolderCodes).ConfigureAwait(false);

				// A missing or empty setting means no favorites. The HashSet drops repeated ids,
				// so a stored "[3,3,7]" becomes {3, 7}.
				var settings = string.IsNullOrEmpty(result.SettingValue) ? new HashSet<int>() : new HashSet<int>(JsonConvert.DeserializeObject<int[]>(result.SettingValue));

				// If the folder is already in the requested state, nothing is written. The
				// requested state and the current ids are returned at once.
				if ((!isFavorite && !settings.Contains(folderNumber)) || (isFavorite && settings.Contains(folderNumber)))
				{
					return new Tuple<bool, IEnumerable<string>>(isFavorite, settings.Select(f => f.ToString()));
				}

				if (isFavorite)
				{
					settings.Add(folderNumber);
				}
				else
				{
					settings.Remove(folderNumber);
				}

				// Serializing through a JArray gives a compact array such as "[3,7]". That exact
				// string is what the server's echoed value is checked against below.
				var jArray = new JArray(settings.ToArray());

				var setUserSetting = new SetUserSetting
				{
					SettingCode = Constants.Settings.FavoriteFolderCodes,
					Value = JsonConvert.SerializeObject(jArray)
				};

				var task2 = await this.SetUserSetting(setUserSetting).ConfigureAwait(false);

				// The change counts as applied only when the returned setting value matches the
				// sent string exactly; otherwise the opposite of isFavorite is reported. The id
				// list always comes from the locally edited set, even when the server did not
				// store it.
				return new Tuple<bool, IEnumerable<string>>(task2.SettingValue == setUserSetting.Value ? isFavorite : !isFavorite, settings.Select(f => f.ToString()));

			}
			catch (Exception e)
			{
				throw ProcessException(e);
			}
		}

		/// <summary>
		/// Change the favorite status of a secret
		/// </summary>
		/// <param name="isFavorite">The new setting value</param>
		/// <param name="secretId">The secret id</param>
		public async Task<Tuple<bool>> ChangeSecretFavoriteStatus(bool isFavorite, string secretId)
        {
            try
            {
                var setSecretFavoriteRequest = new FavoriteSecretArgs
                {
                    IsFavorite = isFavorite
                };

                var favSecretContent = JsonConvert.SerializeObject(setSecretFavoriteRequest);
                var httpContent = new StringContent(favSecretContent, System.Text.Encoding.UTF8, @"application/json");

                // The URL is built by plain concatenation: the endpoint prefix, then the raw
                // secretId, then "/favorite-secret".
                var httpResult = await this.HttpClient.PostAsync(Constants.Endpoints.SettingFavoriteSecret + secretId + "/favorite-secret", httpContent).ConfigureAwait(false);

                if (!httpResult.IsSuccessStatusCode)
                {
                    // If ProcessRequestErrorResponse returns without throwing, the body is still
                    // read and parsed below.
                    await this.ProcessRequestErrorResponse(httpResult, "").ConfigureAwait(false);
                }

                var serverStatus = await httpResult.Content.ReadAsStringAsync().ConfigureAwait(false);

                // The body is parsed as a single JSON boolean, which is returned as the secret's
                // favorite state.
                return new Tuple<bool>(JsonConvert.DeserializeObject<bool>(serverStatus));
            }
            catch (Exception e)
            {
                throw ProcessException(e);
            }
        }

        /// <summary>
        /// Downloads the Connection Manager settings
        /// </summary>
        public async Task<ConnectionManagerSettingsResponse> DownloadConnectionManagerSettings()
        {
				try
				{
					var httpResult = await this.HttpClient.GetAsync(Constants.ManageSettings.DownloadConnectionManagerConfig).ConfigureAwait(false);

					if (!httpResult.IsSuccessStatusCode)
					{
						await this.ProcessRequestErrorResponse(httpResult, "").ConfigureAwait(false);
					}

					var result = await httpResult.Content.ReadAsStringAsync().ConfigureAwait(false);

					// A body of JSON null deserializes to a null result, which is returned as is.
					return JsonConvert.DeserializeObject<ConnectionManagerSettingsResponse>(result);
				}
				catch (Exception e)
				{
					throw ProcessException(e);
				}
			}

        /// <summary>
        /// Gets the current user data
        /// </summary>
        public async Task<CurrentUserModel> GetCurrentUserSettings()
        {
            try
            {
                CurrentUserModel currentUserResult = null;

                var httpDataResult = await this.HttpClient.GetAsync(Constants.Settings.CurrentUserDataUrlV2).ConfigureAwait(false);
               
                if (!httpDataResult.IsSuccessStatusCode)
                {
                    await this.ProcessRequestErrorResponse(httpDataResult, "").ConfigureAwait(false);
                }

                var userResult = await httpDataResult.Content.ReadAsStringAsync().ConfigureAwait(false);
                // The body is deserialized straight into CurrentUserModel. A JSON null body
                // therefore returns null.
                currentUserResult = JsonConvert.DeserializeObject<CurrentUserModel>(userResult);

                return currentUserResult;
            }
            catch (Exception e)
            {
                throw ProcessException(e);
            }
        }

		/// <summary>
		/// Gets the favorite folder ids
		/// </summary>
		public async Task<IEnumerable<string>> GetFolderFavoriteStatus()
		{
			// No try/catch surrounds this method, so failures from GetUserSetting reach the caller
			// without ProcessException.
			var task = this.GetUserSetting(Constants.Settings.FavoriteFolderCodes);

			var result = await task.ConfigureAwait(false);

			// Here the stored ids are read as strings, whereas ChangeFolderFavoriteStatus reads
			// them as ints. Newtonsoft turns numeric tokens such as 7 into "7".
			return string.IsNullOrEmpty(result.SettingValue) ? new string[] { } : JsonConvert.DeserializeObject<string[]>(result.SettingValue);
		}

		/// <summary>
		/// Get all Ticket Systems
		/// </summary>
		public async Task<IEnumerable<TicketSystemModel>> GetTicketSystems()
		{
            try
            {
                List<TicketSystemModel> TicketSystemsResult = new List<TicketSystemModel>();

                var httpDataResult = await this.HttpClient.GetAsync(Constants.TicketSystems.TicketSystemsUrl).ConfigureAwait(false);

                if (!httpDataResult.IsSuccessStatusCode)
                {
                    await this.ProcessRequestErrorResponse(httpDataResult, "").ConfigureAwait(false);
                }

                var ticketResult = await httpDataResult.Content.ReadAsStringAsync().ConfigureAwait(false);
                var tickets = JsonConvert.DeserializeObject<TicketSystemModel[]>(ticketResult);
                // A JSON null body leaves the list empty, so the caller gets an empty sequence
                // rather than null.
                if (tickets != null) TicketSystemsResult.AddRange(tickets);

                return TicketSystemsResult;
            }
            catch (Exception e)
            {
                throw ProcessException(e);
            }
        }


		#endregion
	}
}
