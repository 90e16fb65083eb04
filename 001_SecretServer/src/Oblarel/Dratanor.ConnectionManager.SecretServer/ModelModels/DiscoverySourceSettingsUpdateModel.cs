namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    using System = global::System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class DiscoverySourceSettingsUpdateModel
    {
        public DiscoverySourceSettingsUpdateModel()
        {
        }

        [Newtonsoft.Json.JsonPropertyAttribute("friendlyName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public UpdateFieldValueOfString FriendlyName { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("fullyQualifiedDomainName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public UpdateFieldValueOfString FullyQualifiedDomainName { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("useSecureLDAP", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public UpdateFieldValueOfBoolean UseSecureLDAP { get; set; }
    }
}
