using System;
using System.Collections.Generic;
using System.Net;

namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    /// <summary>api/v1/users/current</summary>
    public class CurrentUserModel
    {
        public int Id { get; set; }
        public string UserName { get; set; }
        public string DisplayName { get; set; }
        public string EmailAddress { get; set; }
        public int DomainId { get; set; }
        public bool Enabled { get; set; }
    }

    /// <summary>A folder of api/v1/folders.</summary>
    public class FolderSummary
    {
        public int Id { get; set; }
        public string FolderName { get; set; }
        public string FolderPath { get; set; }
        public int ParentFolderId { get; set; }
        public int FolderTypeId { get; set; }
        public bool InheritPermissions { get; set; }
        public bool InheritSecretPolicy { get; set; }
        public bool FavoriteFlag { get; set; }
    }

    /// <summary>A page of api/v1/folders.</summary>
    public class FolderSearchResult
    {
        public List<FolderSummary> Records { get; set; } = new List<FolderSummary>();
        public int Total { get; set; }
        public int Skip { get; set; }
        public int Take { get; set; }
        public bool HasNext { get; set; }
    }

    public interface ISecretSummaryExtendedField
    {
        string Name { get; }
        string Value { get; }
    }

    /// <summary>A secret of api/v1/secrets.</summary>
    public class SecretSummary
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int SecretTemplateId { get; set; }
        public string SecretTemplateName { get; set; }
        public int FolderId { get; set; }
        public string FolderPath { get; set; }
        public bool Active { get; set; }
        public bool CheckedOut { get; set; }
        public bool CheckOutEnabled { get; set; }
        public int? CheckOutUserId { get; set; }
        public bool IsRestricted { get; set; }
        public bool RequiresComment { get; set; }
        public bool RequiresApproval { get; set; }
        public bool DoubleLockEnabled { get; set; }
        public bool HidePassword { get; set; }
        public bool InheritsPermissions { get; set; }
        public bool IsFavorite { get; set; }
        public bool HasLauncher { get; set; }
        public DateTime? LastAccessed { get; set; }
        public DateTime? CreateDate { get; set; }
        public int? DaysUntilExpiration { get; set; }
        public string LastHeartBeatStatus { get; set; }
        public ICollection<ISecretSummaryExtendedField> ExtendedFields { get; set; }
    }

    /// <summary>A page of api/v1/secrets.</summary>
    public class SecretRecordModel
    {
        public List<SecretSummary> Records { get; set; } = new List<SecretSummary>();
        public int Total { get; set; }
        public int Skip { get; set; }
        public int Take { get; set; }
        public bool HasNext { get; set; }
    }

    /// <summary>A field of a secret.</summary>
    public class RestSecretItem
    {
        public int? ItemId { get; set; }
        public int? FieldId { get; set; }
        public string FieldName { get; set; }
        public string Slug { get; set; }
        public string FieldDescription { get; set; }
        public string ItemValue { get; set; }
        public string Filename { get; set; }
        public bool? IsFile { get; set; }
        public bool? IsNotes { get; set; }
        public bool? IsPassword { get; set; }
        public bool? IsList { get; set; }
    }

    /// <summary>api/v1/secrets/{id}</summary>
    public class SecretModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int SecretTemplateId { get; set; }
        public string SecretTemplateName { get; set; }
        public int FolderId { get; set; }
        public bool Active { get; set; }
        public bool? CheckOutEnabled { get; set; }
        public bool? CheckedOut { get; set; }
        public int? CheckOutUserId { get; set; }
        public int? CheckOutMinutesRemaining { get; set; }
        public int? CheckOutIntervalMinutes { get; set; }
        public bool IsRestricted { get; set; }
        public bool RequiresComment { get; set; }
        public bool IsFavorite { get; set; }
        public List<RestSecretItem> Items { get; set; }
    }

    /// <summary>The body of a 400 answer.</summary>
    public class BadRequestResponse
    {
        public string ErrorCode { get; set; }
        public string Message { get; set; }
        public object ModelState { get; set; }
    }

    public class AuthenticationFailedResponse
    {
        public string Message { get; set; }
    }

    public class InternalServerErrorResponse
    {
        public string Message { get; set; }
    }

    /// <summary>The arguments of a restricted secret request (comment, double lock, ticket, check-in).</summary>
    public class SecretRestrictedArgs
    {
        public string Comment { get; set; }
        public string DoubleLockPassword { get; set; }
        public string TicketNumber { get; set; }
        public int? TicketSystemId { get; set; }
        public bool? ForceCheckIn { get; set; }
        public bool? IncludeInactive { get; set; }
        public bool? NewPassword { get; set; }
        public bool IsRestricted { get; set; }
    }

    public class Data
    {
        public string notes { get; set; }
    }

    public class SecretCheckOutExtensionModel
    {
        public Data Data { get; set; }
    }

    public class SecretCheckOutExtensionResponse
    {
        public int? CheckOutMinutesRemaining { get; set; }
        public int? CheckOutIntervalMinutes { get; set; }
        public bool Success { get; set; }
    }

    public class SecretResponseCodeModel
    {
        public List<string> ResponseCodes { get; set; }
        public int? SecretId { get; set; }
        public bool Success { get; set; }
    }

    public class TicketSystemModel
    {
        public int TicketSystemId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool? Active { get; set; }
        public bool IsDefault { get; set; }
        public int? ForceRequireTicketNumber { get; set; }
        public string DisplayMessage { get; set; }
    }

    public class CategorizedListSummary
    {
        public string Name { get; set; }
        public string Category { get; set; }
    }

    public class SecretAdSitesResponse
    {
        public List<SiteSelection> Sites { get; set; }
    }

    public class SecretMfaChallengeResponce
    {
        public string acr_values { get; set; }
        public string su_token { get; set; }
    }

    /// <summary>The arguments of a launch: the secret, its launcher and the prompted value.</summary>
    public class LaunchSecretArgs
    {
        public int SecretId { get; set; }
        public int LauncherId { get; set; }
        public int? LauncherTypeId { get; set; }
        public string PromptFieldValue { get; set; }
        public int? SiteId { get; set; }
        public int? GatewayId { get; set; }
        public string ClientInstance { get; set; }
        public string Category { get; set; }
        public string LauncherMethod { get; set; }
    }

    /// <summary>api/v2/secrets/{id}/launcher</summary>
    public class LauncherDetailsV2
    {
        public int? LauncherId { get; set; }
        public string LauncherName { get; set; }
        public string Application { get; set; }
        public bool? RestrictedHost { get; set; }
        public bool? ApprovedList { get; set; }
        public List<RestrictedHostV2> RestrictedHosts { get; set; } = new List<RestrictedHostV2>();
        public PromptedFieldV2 PromptedField { get; set; }
    }

    public class RestrictedHostV2 : RestrictedHost
    {
        public string Value => value;
    }

    public class PromptedFieldV2
    {
        public string Name { get; set; }
        public bool? PromptableField { get; set; }
    }

    /// <summary>Launcher application names with a meaning of their own.</summary>
    public static class Application
    {
        public const string SESSION_CONNECTOR = "session-connector";
    }

    public enum AccessRequestState
    {
        Pending,
        Approved,
        Denied,
        Canceled,
        Expired
    }

    public enum SecretAccessModelStatus
    {
        Pending,
        Approved,
        Denied,
        Canceled,
        Expired
    }

    public class SecretAccessModel
    {
        public int SecretAccessRequestId { get; set; }
        public bool Completed { get; set; }
        public DateTime? RequestDate { get; set; }
        public AccessRequestState Status { get; set; }
        public string StatusDescription { get; set; }
    }

    public class SecretAccessActionResultModel : SecretAccessModel
    {
    }

    public class SecretAccessCreateArgs
    {
        public int SecretId { get; set; }
        public string RequestComment { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public string TicketNumber { get; set; }
        public int? TicketSystemId { get; set; }
    }

    public class SecretAccessUpdateArgs
    {
        public int SecretAccessRequestId { get; set; }
        public SecretAccessModelStatus Status { get; set; }
        public string ResponseComment { get; set; }
    }

    /// <summary>Codes of the user settings that make up the Connection Manager settings.</summary>
    public static class ConnectionManagerUserSettingCode
    {
        public const string DesktopStart = "ConnectionManagerDesktopStart";
        public const string DesktopClientType = "ConnectionManagerDesktopClientType";
        public const string TunnelEnabled = "ConnectionManagerTunnelEnabled";
        public const string IsShowPassword = "ConnectionManagerIsShowPassword";
        public const string LicenceIsValid = "ConnectionManagerLicenceIsValid";
        public const string ExperimentalBorderTheme = "ConnectionManagerExperimentalBorderTheme";
    }

    public class UpdatedSetting
    {
        public string value { get; set; }
    }

    public class TenantSettingValue
    {
        public string value { get; set; }
    }

    public class TenantSettings
    {
        public TenantSettingValue tenantDomainPath { get; set; }
    }

    /// <summary>The answer of a call that wraps its content in a model, as api/v1/configuration/tenant does.</summary>
    public class ApiResponse
    {
        public TenantSettings settings { get; set; }
        public bool success { get; set; }
    }
}

namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer.Result
{
    /// <summary>The folder list of api/folders.</summary>
    public class FolderListResult
    {
        public List<FolderSummary> Folders { get; set; } = new List<FolderSummary>();
    }
}

namespace Dratanor.ConnectionManager.SecretServer.Rest.Models
{
    /// <summary>The body of api/v1/secret-launcher-async.</summary>
    public class LauncherRequest
    {
        public LauncherRequest(int secretId, string clientInstance, string category, int launcherId, string launcherMethod, int? siteId, int? gatewayId)
        {
            SecretId = secretId;
            ClientInstance = clientInstance;
            Category = category;
            LauncherId = launcherId;
            LauncherMethod = launcherMethod;
            SiteId = siteId;
            GatewayId = gatewayId;
        }

        public int SecretId { get; set; }
        public string ClientInstance { get; set; }
        public string Category { get; set; }
        public int LauncherId { get; set; }
        public string LauncherMethod { get; set; }
        public int? SiteId { get; set; }
        public int? GatewayId { get; set; }
        public string PromptFieldValue { get; set; }
    }
}

namespace Dratanor.ConnectionManager.SecretServer.Clients
{
    /// <summary>A request the server answered with a bad request: the status code beside the server's error.</summary>
    public class HttpRequestError : Exceptions.RequestBadException
    {
        public HttpRequestError(HttpStatusCode code, Models.SecretServer.BadRequestResponse badRequestResponse)
            : base(badRequestResponse)
        {
            Code = code;
        }

        public HttpStatusCode Code { get; }
    }
}

namespace Dratanor.ConnectionManager.SecretServer.Settings
{
    /// <summary>Builds the URL of an API call relative to the server's base address.</summary>
    public class ApiSettings
    {
        public Uri BuildUrl(string api, string relativeUrl)
        {
            return new Uri($"{api.Trim('/')}/{relativeUrl.TrimStart('/')}", UriKind.Relative);
        }
    }
}
