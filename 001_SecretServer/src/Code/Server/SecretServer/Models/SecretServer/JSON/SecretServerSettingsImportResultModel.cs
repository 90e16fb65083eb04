namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
	using System = global::System;

	[System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
	public class SecretServerSettingsImportResultModel 
	{
	    public SecretServerSettingsImportResultModel()
	    {
	    }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("errors", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public DictionaryOfStringAndString Errors { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("secretServerSettings", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public SecretServerSettingsModel SecretServerSettings { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("warnings", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public DictionaryOfStringAndString Warnings { get; set; }
	}
}
