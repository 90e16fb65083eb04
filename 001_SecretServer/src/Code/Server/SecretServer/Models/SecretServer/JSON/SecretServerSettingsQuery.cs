namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
	using System = global::System;

	[System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
	public class SecretServerSettingsQuery 
	{
	    public SecretServerSettingsQuery()
	    {
	    }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("loadAdvancedSettings", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public bool? LoadAdvancedSettings { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("loadAll", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public bool? LoadAll { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("loadApplicationSettings", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public bool? LoadApplicationSettings { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("loadEmail", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public bool? LoadEmail { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("loadFolderSettings", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public bool? LoadFolderSettings { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("loadLauncherSettings", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public bool? LoadLauncherSettings { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("loadLicenses", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public bool? LoadLicenses { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("loadLocalUserPasswords", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public bool? LoadLocalUserPasswords { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("loadLogin", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public bool? LoadLogin { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("loadPermissionOptions", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public bool? LoadPermissionOptions { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("loadProtocolHandlerSettings", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public bool? LoadProtocolHandlerSettings { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("loadSaml", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public bool? LoadSaml { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("loadSecurity", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public bool? LoadSecurity { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("loadSessionRecording", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public bool? LoadSessionRecording { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("loadSshCommands", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public bool? LoadSshCommands { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("loadTicketSystem", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public bool? LoadTicketSystem { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("loadUserExperience", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public bool? LoadUserExperience { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("loadUserInterface", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public bool? LoadUserInterface { get; set; }
	}
}
