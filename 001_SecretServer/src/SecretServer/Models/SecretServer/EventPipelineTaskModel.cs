using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;


#nullable enable
namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer;

[GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
public class EventPipelineTaskModel
{
  [JsonProperty("eventEntityTypeId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
  public string? EventEntityTypeId { get; set; }

  [JsonProperty("eventPipelineTaskDescription", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
  public string? EventPipelineTaskDescription { get; set; }

  [JsonProperty("eventPipelineTaskDisplayName", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
  public string? EventPipelineTaskDisplayName { get; set; }

  [JsonProperty("eventPipelineTaskId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
  public int? EventPipelineTaskId { get; set; }

  [JsonProperty("eventPipelineTaskMapId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
  public int? EventPipelineTaskMapId { get; set; }

  [JsonProperty("eventPipelineTaskName", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
  public string? EventPipelineTaskName { get; set; }

  [JsonProperty("isMultiSelect", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
  public bool? IsMultiSelect { get; set; }

  [JsonProperty("settings", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
  public ICollection<EventPipelineTaskSettingValueMapModel>? Settings { get; set; }

  [JsonProperty("sortOrder", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
  public int? SortOrder { get; set; }
}
