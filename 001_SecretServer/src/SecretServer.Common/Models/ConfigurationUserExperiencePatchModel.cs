using System.ComponentModel.DataAnnotations;


namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    /// <summary>
    /// Represents the form values in the Admin->Configuration->User Experience page
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class ConfigurationUserExperiencePatchModel
    {
        public ConfigurationUserExperiencePatchModel()
        {
        }
        
        /// <summary>
        /// Default Language to use for the application.
        /// <br/><br/> Property Name: ApplicationLanguage
        /// <br/><br/>Database Column Length: 4
        /// <br/>Database Column Name: ApplicationLanguage
        /// <br/>Database Column Property: Site.ApplicationLanguage
        /// <br/> System Setting Name: ApplicationLanguage
        /// <br/>System Setting Property Owner: ApplicationLanguage
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("applicationLanguage", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  Dratanor.ConnectionManager.SecretServer.Models.SecretServer.UpdateFieldValueOfInt32 ApplicationLanguage { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("defaultDateFormat", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  Dratanor.ConnectionManager.SecretServer.Models.SecretServer.UpdateFieldValueOfInt32 DefaultDateFormat { get; set; }
        
        /// <summary>
        /// Role to automatically assign to a user when their account is created.
        /// <br/><br/> Property Name: DefaultNewUserRoleId
        /// <br/><br/>Database Column Length: 4
        /// <br/>Database Column Name: DefaultNewUserRoleId
        /// <br/>Database Column Property: Site.DefaultNewUserRoleId
        /// <br/>Database Column Special References...
        /// <br/>= Role.Id
        /// <br/><br/>
        /// <br/>System Setting Name: DefaultNewUserRoleId
        /// <br/>System Setting Property Owner: DefaultNewUserRoleId
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("defaultNewUserRoleId", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  Dratanor.ConnectionManager.SecretServer.Models.SecretServer.UpdateFieldValueOfOptionalInt32 DefaultNewUserRoleId { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("defaultTimeFormat", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  Dratanor.ConnectionManager.SecretServer.Models.SecretServer.UpdateFieldValueOfInt32 DefaultTimeFormat { get; set; }
        
        /// <summary>
        /// True forces a website timeout when the user secret server inactivity timeout triggers.
        /// <br/><br/> Property Name: ForceInactivityTimeout
        /// <br/><br/>Database Column Length: 1
        /// <br/>Database Column Name: ForceInactivityTimeout
        /// <br/>Database Column Property: Site.ForceInactivityTimeout
        /// <br/> System Setting Name: ForceInactivityTimeout
        /// <br/>System Setting Property Owner: ForceInactivityTimeout
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("forceInactivityTimeout", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  Dratanor.ConnectionManager.SecretServer.Models.SecretServer.UpdateFieldValueOfBoolean ForceInactivityTimeout { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("forceInactivityTimeoutMinutes", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  Dratanor.ConnectionManager.SecretServer.Models.SecretServer.UpdateFieldValueOfInt32 ForceInactivityTimeoutMinutes { get; set; }
        
        /// <summary>
        /// True forces secrets to be stored in a folder
        /// <br/><br/> Property Name: RequireFolderForSecret
        /// <br/><br/>Database Column Length: 1
        /// <br/>Database Column Name: RequireFolderForSecret
        /// <br/>Database Column Property: Site.RequireFolderForSecret
        /// <br/> System Setting Name: RequireFolderForSecret
        /// <br/>System Setting Property Owner: RequireFolderForSecret
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("requireFolderForSecret", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  Dratanor.ConnectionManager.SecretServer.Models.SecretServer.UpdateFieldValueOfBoolean RequireFolderForSecret { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("searchDelayMs", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  Dratanor.ConnectionManager.SecretServer.Models.SecretServer.UpdateFieldValueOfInt32 SearchDelayMs { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("secretPasswordHistoryRestrictionAll", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  Dratanor.ConnectionManager.SecretServer.Models.SecretServer.UpdateFieldValueOfBoolean SecretPasswordHistoryRestrictionAll { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("secretPasswordHistoryRestrictionCount", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  Dratanor.ConnectionManager.SecretServer.Models.SecretServer.UpdateFieldValueOfOptionalInt32 SecretPasswordHistoryRestrictionCount { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("secretViewIntervalMinutes", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  Dratanor.ConnectionManager.SecretServer.Models.SecretServer.UpdateFieldValueOfInt32 SecretViewIntervalMinutes { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("serverTimeZoneId", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  Dratanor.ConnectionManager.SecretServer.Models.SecretServer.UpdateFieldValueOfString ServerTimeZoneId { get; set; }
        
        /// <summary>
        /// Logs out users that have been inactive in the UI for more than the number of minutes set here.
        /// <br/><br/> Property Name: UiInactivitySleepMinutes
        /// <br/><br/>Database Column Length: 4
        /// <br/>Database Column Name: UiInactivitySleepMinutes
        /// <br/>Database Column Property: Site.UiInactivitySleepMinutes
        /// <br/> System Setting Name: UiInactivitySleepMinutes
        /// <br/>System Setting Property Owner: UiInactivitySleepMinutes
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("uiInactivitySleepMinutes", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  Dratanor.ConnectionManager.SecretServer.Models.SecretServer.UpdateFieldValueOfInt32 UiInactivitySleepMinutes { get; set; }
    }
}
