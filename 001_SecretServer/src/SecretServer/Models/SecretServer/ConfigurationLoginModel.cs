namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public partial class ConfigurationLoginModel
    {
        public ConfigurationLoginModel()
        {
        }

        [Newtonsoft.Json.JsonPropertyAttribute("allowAutoComplete", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? AllowAutoComplete { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("allowRememberMe", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? AllowRememberMe { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("cacheADCredentials", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? CacheADCredentials { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("defaultLoginDomain", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string DefaultLoginDomain { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("enableDomainSelector", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? EnableDomainSelector { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("enableLoginFailureCAPTCHA", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? EnableLoginFailureCAPTCHA { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("maxConcurrentLoginsPerUser", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? MaxConcurrentLoginsPerUser { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("maximumLoginFailures", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? MaximumLoginFailures { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("maxLoginFailuresBeforeCAPTCHA", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? MaxLoginFailuresBeforeCAPTCHA { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("rememberMeTimeOutMinutes", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? RememberMeTimeOutMinutes { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("sshKeyIntegration", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public ConfigurationLoginSshKeyIntegrationModel SshKeyIntegration { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("twoFactor", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public ConfigurationLoginTwoFactorModel TwoFactor { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("userLockoutTimeMinutes", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? UserLockoutTimeMinutes { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("visualEncryptedKeyboardEnabled", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? VisualEncryptedKeyboardEnabled { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("visualEncryptedKeyboardRequired", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? VisualEncryptedKeyboardRequired { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public partial class ConfigurationLoginSshKeyIntegrationModel
    {
        public ConfigurationLoginSshKeyIntegrationModel()
        {
        }

        [Newtonsoft.Json.JsonPropertyAttribute("authenticationMethod", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? AuthenticationMethod { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("enable", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? Enable { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("expirationInHours", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? ExpirationInHours { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("keyExpires", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? KeyExpires { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("twoFactorBypass", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? TwoFactorBypass { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public partial class ConfigurationLoginTwoFactorModel
    {
        public ConfigurationLoginTwoFactorModel()
        {
        }

        [Newtonsoft.Json.JsonPropertyAttribute("allowTwoFactorRememberMe", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? AllowTwoFactorRememberMe { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("duo", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public ConfigurationLoginTwoFactorDuoModel Duo { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("openIdConnect", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public ConfigurationLoginTwoFactorOpenIdConnectModel OpenIdConnect { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("radius", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public ConfigurationLoginTwoFactorRadiusModel Radius { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("requireTwoFactorForWebLogin", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? RequireTwoFactorForWebLogin { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("requireTwoFactorForWebServices", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? RequireTwoFactorForWebServices { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("twoFactorRememberMeTimeOutDays", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? TwoFactorRememberMeTimeOutDays { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public partial class ConfigurationLoginTwoFactorDuoModel
    {
        public ConfigurationLoginTwoFactorDuoModel()
        {
        }

        [Newtonsoft.Json.JsonPropertyAttribute("apiHostname", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ApiHostname { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("enable", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? Enable { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("integrationKey", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string IntegrationKey { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("secretKey", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string SecretKey { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("useRadiusUsername", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? UseRadiusUsername { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public partial class ConfigurationLoginTwoFactorOpenIdConnectModel
    {
        public ConfigurationLoginTwoFactorOpenIdConnectModel()
        {
        }

        [Newtonsoft.Json.JsonPropertyAttribute("addNewUsersToZendedexOne", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? AddNewUsersToZendedexOne { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("clientId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ClientId { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("clientSecret", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ClientSecret { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("enable", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? Enable { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("logoutUrl", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string LogoutUrl { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("serverUrl", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ServerUrl { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("useZendedexOneAuthAsDefault", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? UseZendedexOneAuthAsDefault { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public partial class ConfigurationLoginTwoFactorRadiusModel
    {
        public ConfigurationLoginTwoFactorRadiusModel()
        {
        }

        [Newtonsoft.Json.JsonPropertyAttribute("attemptUserPassword", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? AttemptUserPassword { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("clientPortRange", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ClientPortRange { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("defaultUsername", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string DefaultUsername { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("disableNasIpAddressAttribute", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? DisableNasIpAddressAttribute { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("enable", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? Enable { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("enableFailoverServer", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? EnableFailoverServer { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("enableRadiusNasId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? EnableRadiusNasId { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("failoverServerIP", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string FailoverServerIP { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("failoverServerPort", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? FailoverServerPort { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("failoverSharedSecret", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string FailoverSharedSecret { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("failoverTimeoutSeconds", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? FailoverTimeoutSeconds { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("loginExplanation", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string LoginExplanation { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("nasId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string NasId { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("protocol", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? Protocol { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("serverIP", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ServerIP { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("serverPort", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? ServerPort { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("sharedSecret", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string SharedSecret { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("sharedSecretSameForAllUsers", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? SharedSecretSameForAllUsers { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("timeoutSeconds", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? TimeoutSeconds { get; set; }
    }
}
