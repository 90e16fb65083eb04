/*
 * Connection settings and session state for a Secret Server vault: URL, credentials,
 * authentication and two-factor mode, OAuth and platform tokens, and the templates to load. Equals
 * compares the configuration fields and delegates the nested ConnectionManagerSettings and the
 * template list to private helpers. GetVaultLoginUrl builds the sign-in address from Url plus
 * either LoginPage or a default path chosen by vault type. NeedInteractivity decides from AuthType
 * whether the stored password or access token is enough to sign in without prompting.
 */
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Models.Security;
using Dratanor.ConnectionManager.SecureStrings;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace Dratanor.ConnectionManager.Common.Models
{
    public class SecretServerRepository: SecretRepository, IEquatable<SecretServerRepository>
    {
        public SecretServerRepository() : base(SecretRepositoryType.SecretServer)
        {
        }
        public string Url { get; set; }
        [Obsolete]
        public string PlatformUrl { get; set; }
        public string UserName { get; set; }

        [JsonConverter(typeof(SecStrNewtonsoftJsonConverter))]
        public SecStr Password { get; set; }
        public string Domain { get; set; }
        public SecretServerAuthType AuthType { get; set; }
        public VaultType VaultType { get; set; }
        public SecretServerTwoFactorAuthType TwoFactorAuthType { get; set; }
        public string PinCode { get; set; }
        public bool StoreCredentialsInLocalStorage { get; set; }
        public string[] SecretTempletes  { get; set; }
        public bool LoadAllTemplates { get; set; }
        public bool Reconnect { get; set; }
        public SecretServerToken Token { get; set; }
        public PlatformToken PlatformToken { get; set; }
        public ConnectionManagerSettings ConnectionManagerSettings { get; set; }
        public string Guid { get; set; }
        public string LoginPage { get; set; }

        /// <summary>
        /// Passwords count as equal when == holds or when both are set or both unset. Two different
        /// non-empty passwords therefore compare equal, while "x" against null does not. Templates
        /// are compared only when LoadAllTemplates is false; when it is true the lists are ignored.
        /// </summary>
        public bool Equals(SecretServerRepository other)
        {
            return Id == other.Id
                && Name == other.Name
                && Type == other.Type
                && IsAutoload == other.IsAutoload
                && Domain == other.Domain
                && StoreCredentialsInLocalStorage == other.StoreCredentialsInLocalStorage
                && (Password == other.Password || Password.IsNullOrEmpty() == other.Password.IsNullOrEmpty())
                && TwoFactorAuthType == other.TwoFactorAuthType
                && Url == other.Url
                && Reconnect == other.Reconnect
                && UserName == other.UserName
                && AuthType == other.AuthType
                && AreCmSettingsEqual(other.ConnectionManagerSettings)
                && LoadAllTemplates == other.LoadAllTemplates
                && (LoadAllTemplates ? true : AreTemplatesEqual(other.SecretTempletes));

        }

        /// <summary>
        /// Both null counts as equal and exactly one null as unequal; otherwise only
        /// AllowLocalConnections and AllowSavingSecretServerCredentials are compared.
        /// </summary>
        private bool AreCmSettingsEqual(ConnectionManagerSettings settings)
        {
            if (ConnectionManagerSettings == null && settings == null)
                return true;

            if (ConnectionManagerSettings == null || settings == null)
                return false;

           return ConnectionManagerSettings.AllowLocalConnections == settings.AllowLocalConnections
            && ConnectionManagerSettings.AllowSavingSecretServerCredentials == settings.AllowSavingSecretServerCredentials
            ;
        }

        /// <summary>
        /// Order-insensitive check: both lists must have the same length and each of this
        /// repository's templates must appear in the other, so {"a","b"} equals {"b","a"}. The null
        /// tests short-circuit before Length is read, so a null array is never dereferenced.
        /// </summary>
        private bool AreTemplatesEqual(string[] templates)
        {
            if (SecretTempletes == null && templates == null)
                return true;

            if (SecretTempletes == null && templates != null || SecretTempletes != null && templates == null || SecretTempletes.Length != templates.Length)
                return false;

            foreach (var templete in SecretTempletes)
            {
                if (templates.FirstOrDefault(t => t == templete) == null)
                    return false;
            }

            return true;
        }

        /// <summary>The separator of the folder paths of a Secret Server repository.</summary>
        public string GetPathSeparator()
        {
            return "/";
        }

        /// <summary>
        /// Url is trimmed of leading and trailing slashes before a path is appended, so "host/ss/"
        /// becomes "host/ss" followed by "/Authentication/Authenticate/". When LoginPage is set, it
        /// is appended as given in place of the default, so it must supply its own leading
        /// separator. Cloud vaults use a different default endpoint.
        /// </summary>
        public string GetVaultLoginUrl()
        {
            if (!string.IsNullOrEmpty(LoginPage))
            {
                return Url.Trim('/') + LoginPage;
            }

            return VaultType == VaultType.SecretServerCloud ? Url.Trim('/') + "/AuthenticationEndpoints/Authenticate/" : Url.Trim('/') + "/Authentication/Authenticate/";
        }

        /// <summary>
        /// Local sign-in needs a prompt when no password is stored or any two-factor mode is set.
        /// The OAuth variants need one only when there is no access token; token expiry is not
        /// checked here. Any other AuthType throws NotSupportedException.
        /// </summary>
        public bool NeedInteractivity()
        {
            var needInteractivity = false;
            switch (AuthType)
            {
                case SecretServerAuthType.Local:
                    needInteractivity = Password.IsNullOrEmpty() || TwoFactorAuthType != SecretServerTwoFactorAuthType.None;
                    break;
                case SecretServerAuthType.OAuth:
                case SecretServerAuthType.SsoOAuth:
                case SecretServerAuthType.OAuthCert:
                    needInteractivity = string.IsNullOrEmpty(Token?.AccessToken);
                    break;
                default:
                    throw new NotSupportedException();
            }

            return needInteractivity;
        }
    }
}
