
namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    #pragma warning disable 8073
    #pragma warning disable 3016
    #pragma warning disable 8603

    /// <summary>Represents a page of records with some meta information.</summary>
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class IPagingOfSystemLogSummaryModel 
    {
            /// <summary>The paged records.</summary>
            [Newtonsoft.Json.JsonProperty("records", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
            public System.Collections.Generic.ICollection<SystemLogSummaryModel> Records { get; set; }
    
            /// <summary>Defines the collection of Sort entities used when sorting paged results.</summary>
            [Newtonsoft.Json.JsonProperty("sortBy", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
            public System.Collections.Generic.ICollection<Sort> SortBy { get; set; }

    }
}
#pragma warning restore 8073
#pragma warning restore 3016
#pragma warning restore 8603
