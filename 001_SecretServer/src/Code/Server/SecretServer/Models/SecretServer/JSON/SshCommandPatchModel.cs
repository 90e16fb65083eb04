namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
	using System = global::System;

	[System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
	public class SshCommandPatchModel 
	{
	    public SshCommandPatchModel()
	    {
	    }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("command", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public UpdateFieldValueOfString Command { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("name", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public UpdateFieldValueOfString Name { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("sortOrder", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public UpdateFieldValueOfInt32 SortOrder { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("sshCommandGuid", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public System.Guid? SshCommandGuid { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("sshCommandId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public int? SshCommandId { get; set; }
	}
}
