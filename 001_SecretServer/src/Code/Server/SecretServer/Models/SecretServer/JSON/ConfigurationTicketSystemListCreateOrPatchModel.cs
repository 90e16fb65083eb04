namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
	using System = global::System;

	[System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
	public class ConfigurationTicketSystemListCreateOrPatchModel 
	{
	    public ConfigurationTicketSystemListCreateOrPatchModel()
	    {
	    }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("ticketSystemList", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public System.Collections.Generic.ICollection<TicketSystemPatchModel> TicketSystemList { get; set; }
	}
}
