using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Net.Http;
using System.Net.Http.Headers;


#nullable enable
namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer;

[GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
public class Setting
{
  [JsonProperty("active", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
  public bool? Active { get; set; }

  [JsonProperty("canEdit", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
  public bool? CanEdit { get; set; }

  [JsonProperty("canEditValue", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
  public bool? CanEditValue { get; set; }

  [JsonProperty("childLoadSQL", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
  public string? ChildLoadSQL { get; set; }

  [JsonProperty("defaultValue", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
  public string? DefaultValue { get; set; }

  [JsonProperty("isVisible", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
  public bool? IsVisible { get; set; }

  [JsonProperty("nameLocalizeKey", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
  public string? NameLocalizeKey { get; set; }

  [JsonProperty("parentSettingId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
  public int? ParentSettingId { get; set; }

  [JsonProperty("regexValidation", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
  public string? RegexValidation { get; set; }

  [JsonProperty("settingId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
  public int? SettingId { get; set; }

  [JsonProperty("settingName", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
  public string? SettingName { get; set; }

  [JsonProperty("settingSectionId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
  public int? SettingSectionId { get; set; }

  [JsonProperty("settingType", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
  [JsonConverter(typeof (StringEnumConverter))]
  public SettingType? SettingType { get; set; }

  [JsonProperty("sortOrder", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
  public int? SortOrder { get; set; }

  [JsonProperty("subSettingSectionId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
  public int? SubSettingSectionId { get; set; }

  [JsonProperty("tooltipLocalizeKey", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
  public string? TooltipLocalizeKey { get; set; }
}
