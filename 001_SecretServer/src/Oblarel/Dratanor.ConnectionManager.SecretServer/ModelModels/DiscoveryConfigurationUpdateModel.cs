namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    using System = global::System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class DiscoveryConfigurationUpdateModel
    {
        public DiscoveryConfigurationUpdateModel()
        {
        }

        [Newtonsoft.Json.JsonPropertyAttribute("dependencyNotFoundThreshold", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public UpdateFieldValueOfInt32 DependencyNotFoundThreshold { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("discoveryIntervalDays", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public UpdateFieldValueOfInt32 DiscoveryIntervalDays { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("discoveryIntervalHours", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public UpdateFieldValueOfInt32 DiscoveryIntervalHours { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("discoveryScanOffsetHours", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public UpdateFieldValueOfInt32 DiscoveryScanOffsetHours { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("enableDiscovery", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public UpdateFieldValueOfBoolean EnableDiscovery { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("engineADDiscoveryBatchSize", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public UpdateFieldValueOfInt32 EngineADDiscoveryBatchSize { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("ignoreClusterNodeObjects", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public UpdateFieldValueOfBoolean IgnoreClusterNodeObjects { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("maxLogAgeDays", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public UpdateFieldValueOfInt32 MaxLogAgeDays { get; set; }
    }
}
