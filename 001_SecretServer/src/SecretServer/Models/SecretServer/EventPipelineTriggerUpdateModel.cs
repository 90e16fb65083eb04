using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Net.Http.Headers;


#nullable enable
namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer;

[GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
public class EventPipelineTriggerUpdateModel
{
  [JsonProperty("eventActionId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
  public UpdateFieldValueOfInt32? EventActionId { get; set; }
}
