namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    using System = global::System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class DiscoveryStatusModel
    {
        public DiscoveryStatusModel()
        {
        }

        [Newtonsoft.Json.JsonPropertyAttribute("actions", ItemConverterType = typeof(Newtonsoft.Json.Converters.StringEnumConverter), Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<DiscoveryActionType> Actions { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("discoveryComputerScanEndDateTime", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTime? DiscoveryComputerScanEndDateTime { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("discoveryComputerScanStartDateTime", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTime? DiscoveryComputerScanStartDateTime { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("discoveryFetchEndDateTime", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTime? DiscoveryFetchEndDateTime { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("discoveryFetchStartDateTime", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTime? DiscoveryFetchStartDateTime { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("discoverySourceCount", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? DiscoverySourceCount { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("isDiscoveryComputerScanRunning", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? IsDiscoveryComputerScanRunning { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("isDiscoveryEnabled", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? IsDiscoveryEnabled { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("isDiscoveryFetchRunning", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? IsDiscoveryFetchRunning { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("nextComputerScanDiscoveryDateTime", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTime? NextComputerScanDiscoveryDateTime { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("nextFetchDiscoveryDateTime", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTime? NextFetchDiscoveryDateTime { get; set; }
    }
}
