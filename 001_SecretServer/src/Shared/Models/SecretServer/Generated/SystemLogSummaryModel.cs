
namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    #pragma warning disable 8073
    #pragma warning disable 3016
    #pragma warning disable 8603

    /// <summary>Represents a brief system log record summary.</summary>
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class SystemLogSummaryModel 
    {
            [Newtonsoft.Json.JsonProperty("correlationId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
            public string CorrelationId { get; set; }
    
            [Newtonsoft.Json.JsonProperty("dateRecorded", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
            public System.DateTime? DateRecorded { get; set; }
    
            [Newtonsoft.Json.JsonProperty("logLevel", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
            public string LogLevel { get; set; }
    
            /// <summary>The event friendly message text.</summary>
            [Newtonsoft.Json.JsonProperty("logMessage", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
            public string LogMessage { get; set; }

            [Newtonsoft.Json.JsonProperty("machineName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
            public string MachineName { get; set; }

    }
}
#pragma warning restore 8073
#pragma warning restore 3016
#pragma warning restore 8603
