namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    using System = global::System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class DiscoveryConfigurationModel
    {
        public DiscoveryConfigurationModel()
        {
        }

        [Newtonsoft.Json.JsonPropertyAttribute("discoveryIntervalDays", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? DiscoveryIntervalDays { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("discoveryIntervalHours", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? DiscoveryIntervalHours { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("discoveryScanOffsetHours", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? DiscoveryScanOffsetHours { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("enableDiscovery", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? EnableDiscovery { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("engineADDiscoveryBatchSize", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? EngineADDiscoveryBatchSize { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("ignoreClusterNodeObjects", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? IgnoreClusterNodeObjects { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("maxLogAgeDays", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? MaxLogAgeDays { get; set; }
    }
}
