/*
 * A SecretServerRepository whose credentials, tokens and several per-user settings are redeclared
 * with new and marked JsonIgnore, keeping them out of its JSON form.
 */
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Models.Security;
using Dratanor.ConnectionManager.SecureStrings;
using Newtonsoft.Json;

namespace Dratanor.ConnectionManager.Common.Models
{
    public class SecretServerRepositoryPublic : SecretServerRepository
    {
        public SecretServerRepositoryPublic() : base()
        {
        }

        /// <summary>
        /// These members hide rather than override, so values set through this type are separate
        /// from the base properties read by base methods such as Equals, NeedInteractivity and
        /// GetVaultLoginUrl.
        /// </summary>
        [JsonIgnore]
        public new SecStr Password { get; set; }
        [JsonIgnore]
        public new SecretServerToken Token { get; set; }
        [JsonIgnore]
        public new PlatformToken PlatformToken { get; set; }
        [JsonIgnore]
        public new string PinCode { get; set; }
        [JsonIgnore]
        public new bool StoreCredentialsInLocalStorage { get; set; }
        [JsonIgnore]
        public new string[] SecretTempletes { get; set; }
        [JsonIgnore]
        public new bool Reconnect { get; set; }
        [JsonIgnore]
        public new VaultType VaultType { get; set; }
        [JsonIgnore]
        public new SecretServerTwoFactorAuthType TwoFactorAuthType { get; set; }
        [JsonIgnore]
        public new bool IsAutoload { get; set; }
    }
}
