namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
	using System = global::System;

	[System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
	public class ConfigurationSshCommandImportModel 
	{
	    public ConfigurationSshCommandImportModel()
	    {
	    }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("sshCommandBlocklists", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public System.Collections.Generic.ICollection<SshCommandBlocklistPatchModel> SshCommandBlocklists { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("sshCommandMenuMaps", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public System.Collections.Generic.ICollection<ConfigurationSshCommandMenuMapModel> SshCommandMenuMaps { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("sshCommandMenus", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public System.Collections.Generic.ICollection<ConfigurationSshCommandMenuModel> SshCommandMenus { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("sshCommands", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public System.Collections.Generic.ICollection<SshCommandPatchModel> SshCommands { get; set; }
	}
}
