namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
	using System = global::System;

	[System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
	public class SshCommandBlocklistPatchModel 
	{
	    public SshCommandBlocklistPatchModel()
	    {
	    }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("active", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public UpdateFieldValueOfBoolean Active { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("description", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public UpdateFieldValueOfString Description { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("name", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public UpdateFieldValueOfString Name { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("sshCommandBlocklistId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public System.Guid? SshCommandBlocklistId { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("sshCommandIds", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public UpdateFieldValueOfGuidOf SshCommandIds { get; set; }
	}
}
