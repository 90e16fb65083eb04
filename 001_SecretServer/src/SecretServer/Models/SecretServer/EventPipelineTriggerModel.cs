using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Net.Http.Headers;


#nullable enable
namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer;

[GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
public class EventPipelineTriggerModel
{
  [JsonProperty("entityTypeDisplayName", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
  public string? EntityTypeDisplayName { get; set; }

  [JsonProperty("eventActionId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
  public int? EventActionId { get; set; }

  [JsonProperty("eventPipelineId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
  public int? EventPipelineId { get; set; }

  [JsonProperty("eventPipelineTriggerId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
  public int? EventPipelineTriggerId { get; set; }

  [JsonProperty("triggerDisplayName", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
  public string? TriggerDisplayName { get; set; }
}
