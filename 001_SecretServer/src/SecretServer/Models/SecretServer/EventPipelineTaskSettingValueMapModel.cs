using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Net.Http.Headers;


#nullable enable
namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer;

[GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
public class EventPipelineTaskSettingValueMapModel
{
  [JsonProperty("eventPipelineTaskMapId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
  public int? EventPipelineTaskMapId { get; set; }

  [JsonProperty("eventPipelineTaskSettingValueMapId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
  public int? EventPipelineTaskSettingValueMapId { get; set; }

  [JsonProperty("overrideDefault", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
  public bool? OverrideDefault { get; set; }

  [JsonProperty("setting", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
  public SettingForDisplay? Setting { get; set; }

  [JsonProperty("settingDisplay", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
  public string? SettingDisplay { get; set; }

  [JsonProperty("settingDisplayValue", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
  public string? SettingDisplayValue { get; set; }

  [JsonProperty("settingId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
  public int? SettingId { get; set; }

  [JsonProperty("settingValue", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
  public string? SettingValue { get; set; }

  [JsonProperty("usingDefault", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
  public bool? UsingDefault { get; set; }
}
