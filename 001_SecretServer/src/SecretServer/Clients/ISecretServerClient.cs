/*
 * Declares the server calls the connection layer makes once signed in. They read the current user,
 * version, license and settings, browse folders, templates and secrets, and act on single secrets
 * through access requests, checkout, launch and favorites. Every call is asynchronous except
 * GetAccessToken, which returns its string directly.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.SecretServer.Models.SecretServer;

namespace Dratanor.ConnectionManager.SecretServer.Clients
{
    internal interface ISecretServerClient : ISecretClientBase
    {
        Task<CurrentUserModel> GetCurrentUser();

        Task<VersionResponse> GetVersion();

        Task<LicenseResponse> GetLicense();

        /// <summary>
        /// parentFolder defaults to null, so callers may omit it.
        /// </summary>
        Task<IEnumerable<FolderSummary>> GetFolders(string parentFolder = null);

        Task<IEnumerable<FolderSummary>> GetFoldersPage(string parentFolder, GetEntitiesRequest request);

        Task<FolderSummary> GetFolder(string id);

        Task<IEnumerable<SecretTemplateRecord>> GetSecretTemplates();

        Task<IEnumerable<SecretSummary>> GetSecrets(string parentId);

        /// <summary>
        /// Unlike GetSecrets, paging here uses explicit skip and take values, and the result pairs
        /// the page's list with an integer.
        /// </summary>
        Task<Tuple<List<SecretSummary>, int>> GetSecretsPage(GetEntitiesRequest request, int skip, int take);

        Task<IEnumerable<SecretSummary>> GetSharedSecrets(string[] templates);

        /// <summary>
        /// The result pairs a SecretModel with a BadRequestResponse, so a caller can inspect both
        /// the secret and any error returned with it.
        /// </summary>
        Task<Tuple<SecretModel, BadRequestResponse>> GetSecret(string secretId);

        Task<IEnumerable<SecretLauncher>> GetLaunchers(string secretId);

        Task<IEnumerable<TicketSystemModel>> GetActiveTicketSystems();

        /// <summary>
        /// Takes SecretRestrictedArgs as extra input for the read, and like GetSecret returns the
        /// secret paired with a BadRequestResponse.
        /// </summary>
        Task<Tuple<SecretModel, BadRequestResponse>> GetRestrictedSecret(string secretId, SecretRestrictedArgs restrictSecret);

        Task<Tuple<bool, BadRequestResponse>> PostViewCommentSecret(string secretId, SecretRestrictedArgs restrictSecret);

        Task<SecretAccessModel> RequestSecretAccess(SecretAccessCreateArgs request);

        Task<IEnumerable<SecretAccessModel>> GetSecretAccessRequests(string secretId);

        Task<SecretAccessActionResultModel> UpdateSecretAccessRequest(SecretAccessUpdateArgs secretAccessUpdateArgs);

        Task<SecretSummary> CheckinSecret(string secretId, SecretRestrictedArgs restrictSecret);

        Task<SecretCheckOutExtensionResponse> ExtendCheckoutSecret(string secretId, SecretCheckOutExtensionModel restrictSecret);

        Task<SecretInternalResponse> GetSecretInternalData(string secretId);

        Task<ConnectionManagerSettingsResponse> GetConnectionManagerSettings();

        Task<IEnumerable<SecretSummary>> GetFavoriteSecrets();

        /// <summary>
        /// Returns a one-element tuple holding only a bool, whereas FavoriteFolder pairs its bool
        /// with a sequence of strings.
        /// </summary>
        Task<Tuple<bool>> FavoriteSecret(string secretId, bool isFavorite);

        Task<IEnumerable<string>> GetFavoriteFolders();

        Task<Tuple<bool, IEnumerable<string>>> FavoriteFolder(string folderId, bool isFavorite);

        Task<SecretDetailStateViewModel> GetSecretState(string secretId);

        Task<SecretResponseCodeModel> CheckoutSecret(string secretId);

        Task<byte[]> DownloadSecretFieldFileBySlug(string secretId, string fieldSlugName);

        Task<LaunchedSecretRecord> LaunchSecret(LaunchSecretArgs launchSecretArgs);

        Task<PrepareLauncherResult> PrepareLauncherSession(LaunchSecretArgs launchSecretArgs);

        Task<List<CategorizedListSummary>> GetSecretFieldLists(string secretId, string fieldSlugName);

        Task<IEnumerable<SiteSelection>> GetSecretInternalAdSites(string secretId, string launcherId);

        Task<SecretMfaChallengeResponce> GetSecretMfaData(string secretId);

        Task<SecretModel> GetSecretFields(string secretId);

        /// <summary>
        /// The only member that is not asynchronous: it returns a string at once rather than a
        /// Task.
        /// </summary>
        string GetAccessToken();
    }
}
