using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Net.Http.Headers;


#nullable enable
namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer;

[GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
public class EventPipelineTaskMapUpdateModel
{
  [JsonProperty("eventPipelineTaskId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
  public UpdateFieldValueOfInt32? EventPipelineTaskId { get; set; }

  [JsonProperty("eventPipelineTaskMapId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
  public UpdateFieldValueOfOptionalInt32? EventPipelineTaskMapId { get; set; }

  [JsonProperty("eventPipelineTaskName", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
  public UpdateFieldValueOfString? EventPipelineTaskName { get; set; }

  [JsonProperty("settings", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
  public UpdateFieldValueOfSettingUpdateModelOf? Settings { get; set; }

  [JsonProperty("sortOrder", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
  public UpdateFieldValueOfInt32? SortOrder { get; set; }
}
