/*
 * Holds an access token and a refresh token with an optional expiry; ToString prints only the
 * expiry, never the token strings.
 */
using System;

namespace Dratanor.ConnectionManager.Common.Models
{
    public class SecretServerToken
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public DateTime? TokenExpiresOn { get; set; }
        public override string ToString()
        {
            return $"Token expires on: {TokenExpiresOn}";
        }
    }
}
