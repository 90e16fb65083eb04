using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Net.Http.Headers;


#nullable enable
namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer;

[GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
public class EventPipelineUpdateModel
{
  [JsonProperty("active", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
  public UpdateFieldValueOfBoolean? Active { get; set; }

  [JsonProperty("eventPipelineDescription", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
  public UpdateFieldValueOfString? EventPipelineDescription { get; set; }

  [JsonProperty("eventPipelineName", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
  public UpdateFieldValueOfString? EventPipelineName { get; set; }

  [JsonProperty("filters", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
  public UpdateFieldValueOfEventPipelineFilterMapUpdateModelOf? Filters { get; set; }

  [JsonProperty("tasks", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
  public UpdateFieldValueOfEventPipelineTaskMapUpdateModelOf? Tasks { get; set; }

  [JsonProperty("triggers", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
  public UpdateFieldValueOfEventPipelineTriggerUpdateModelOf? Triggers { get; set; }
}
