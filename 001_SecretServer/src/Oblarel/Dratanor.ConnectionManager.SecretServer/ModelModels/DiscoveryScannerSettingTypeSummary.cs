namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    using System = global::System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class DiscoveryScannerSettingTypeSummary
    {
        public DiscoveryScannerSettingTypeSummary()
        {
        }

        [Newtonsoft.Json.JsonPropertyAttribute("discoveryItemScannerDescription", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string DiscoveryItemScannerDescription { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("discoveryItemScannerId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? DiscoveryItemScannerId { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("discoveryItemScannerName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string DiscoveryItemScannerName { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("discoveryScanTypeId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? DiscoveryScanTypeId { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("isSuggested", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? IsSuggested { get; set; }
    }
}
