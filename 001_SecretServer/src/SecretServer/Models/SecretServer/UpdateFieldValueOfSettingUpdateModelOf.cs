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
public class UpdateFieldValueOfSettingUpdateModelOf
{
  [JsonProperty("dirty", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
  public bool? Dirty { get; set; }

  [JsonProperty("value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
  public ICollection<SettingUpdateModel>? Value { get; set; }
}
