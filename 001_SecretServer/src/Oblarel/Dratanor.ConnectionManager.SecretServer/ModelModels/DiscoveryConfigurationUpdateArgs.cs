namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    using System = global::System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class DiscoveryConfigurationUpdateArgs
    {
        public DiscoveryConfigurationUpdateArgs()
        {
        }

        [Newtonsoft.Json.JsonPropertyAttribute("data", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public DiscoveryConfigurationUpdateModel Data { get; set; }
    }
}
