using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class TicketSystemModelV2
    {
        public TicketSystemModelV2()
        {
        }

        [JsonProperty("active", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? Active { get; set; }

        [JsonProperty("addCommentsToTicket", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? AddCommentsToTicket { get; set; }

        [JsonProperty("bmcChangeManagementCommentWorkType", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string BmcChangeManagementCommentWorkType { get; set; }

        [JsonProperty("bmcIncidentManagementCommentWorkType", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string BmcIncidentManagementCommentWorkType { get; set; }

        [JsonProperty("bmcRemedyAuthentication", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string BmcRemedyAuthentication { get; set; }

        [JsonProperty("bmcRemedyUrlEndpoint", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string BmcRemedyUrlEndpoint { get; set; }

        [JsonProperty("description", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Description { get; set; }

        [JsonProperty("displayMessage", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string DisplayMessage { get; set; }

        [JsonProperty("forceRequireTicketNumber", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(StringEnumConverter))]
        public ForceRequireTicketSystemOptions? ForceRequireTicketNumber { get; set; }

        [JsonProperty("isDefault", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsDefault { get; set; }

        [JsonProperty("name", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }

        [JsonProperty("organizationId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? OrganizationId { get; set; }

        [JsonProperty("powerShellAddCommentScriptArguments", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string PowerShellAddCommentScriptArguments { get; set; }

        [JsonProperty("powerShellAddCommentScriptId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? PowerShellAddCommentScriptId { get; set; }

        [JsonProperty("powerShellAddTicketCommentScriptArguments", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string PowerShellAddTicketCommentScriptArguments { get; set; }

        [JsonProperty("powerShellAddTicketCommentScriptId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? PowerShellAddTicketCommentScriptId { get; set; }

        [JsonProperty("powerShellRunAsAccountSecretId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? PowerShellRunAsAccountSecretId { get; set; }

        [JsonProperty("powerShellTicketStatusScriptArguments", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string PowerShellTicketStatusScriptArguments { get; set; }

        [JsonProperty("powerShellTicketStatusScriptId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? PowerShellTicketStatusScriptId { get; set; }

        [JsonProperty("serviceNowAllowedStatuses", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string ServiceNowAllowedStatuses { get; set; }

        [JsonProperty("serviceNowDomainName", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string ServiceNowDomainName { get; set; }

        [JsonProperty("siteId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? SiteId { get; set; }

        [JsonProperty("systemCredentialSecretId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? SystemCredentialSecretId { get; set; }

        [JsonProperty("ticketNumberErrorMessage", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string TicketNumberErrorMessage { get; set; }

        [JsonProperty("ticketNumberValidation", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string TicketNumberValidation { get; set; }

        [JsonProperty("ticketSystemId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? TicketSystemId { get; set; }

        [JsonProperty("ticketSystemType", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(StringEnumConverter))]
        public TicketSystemTypes? TicketSystemType { get; set; }

        [JsonProperty("viewTicketUrl", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string ViewTicketUrl { get; set; }
    }
}
