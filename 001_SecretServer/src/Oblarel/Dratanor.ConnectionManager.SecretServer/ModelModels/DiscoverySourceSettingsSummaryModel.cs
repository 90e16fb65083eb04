namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    using System = global::System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class DiscoverySourceSettingsSummaryModel
    {
        public DiscoverySourceSettingsSummaryModel()
        {
        }

        [Newtonsoft.Json.JsonPropertyAttribute("distinguishedName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string DistinguishedName { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("domainType", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string DomainType { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("friendlyName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string FriendlyName { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("fullyQualifiedDomainName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string FullyQualifiedDomainName { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("netBIOSName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string NetBIOSName { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("useSecureLDAP", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? UseSecureLDAP { get; set; }
    }
}
