namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
	using System = global::System;

	[System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
	public class SecretSessionSummary 
	{
	    public SecretSessionSummary()
	    {
	    }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("accessedByName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public string AccessedByName { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("active", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public bool? Active { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("auditSecretId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public int? AuditSecretId { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("duration", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public int? Duration { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("endDate", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public System.DateTime? EndDate { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("endDateDisplay", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public string EndDateDisplay { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("errorMessage", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public string ErrorMessage { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("fileExtension", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public string FileExtension { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("hasKeyStrokes", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public bool? HasKeyStrokes { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("hasProcesses", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public bool? HasProcesses { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("hasProcessingError", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public bool? HasProcessingError { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("isDeleted", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public bool? IsDeleted { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("isLauncher", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public bool? IsLauncher { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("launchedSuccessfully", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public bool? LaunchedSuccessfully { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("launcherName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public string LauncherName { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("launcherSessionGuid", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public System.Guid? LauncherSessionGuid { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("launcherSessionStatus", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public int? LauncherSessionStatus { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("launcherTypeId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public int? LauncherTypeId { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("machineName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public string MachineName { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("matchingSearchTypes", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public string MatchingSearchTypes { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("pbaId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public long? PbaId { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("secretId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public int? SecretId { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("secretName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public string SecretName { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("secretSessionId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public int? SecretSessionId { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("secretSessionUserName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public string SecretSessionUserName { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("sessionMovieProcessComplete", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public bool? SessionMovieProcessComplete { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("startDate", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public System.DateTime? StartDate { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("startDateDisplay", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public string StartDateDisplay { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("userDomainName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public string UserDomainName { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("userId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public int? UserId { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("userName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public string UserName { get; set; }
	
	    [Newtonsoft.Json.JsonPropertyAttribute("userNameForDisplay", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public string UserNameForDisplay { get; set; }
	}
}
