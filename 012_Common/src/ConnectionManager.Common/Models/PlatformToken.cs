using Newtonsoft.Json;

namespace Dratanor.ConnectionManager.Common.Models
{
    /// <summary>
    /// Represent a OAuth 2.0 Token from Dratanor Platform
    /// </summary>
    public class PlatformToken
    {
        /// <summary>
        /// Gets the access token.
        /// </summary>
        /// <value>
        ///     The access token.
        /// </value>
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        /// <summary>
        /// Gets the refresh token.
        /// </summary>
        /// <value>
        ///     The refresh token.
        /// </value>
        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }

        /// <summary>
        /// Gets the ID token.
        /// </summary>
        /// <value>
        ///     The ID token.
        /// </value>
        [JsonProperty("id_token")]
        public string IDToken { get; set; }

        /// <summary>
        /// Gets the type of the token.
        /// </summary>
        /// <value>
        ///     The type of the token.
        /// </value>
        [JsonProperty("token_type")]
        public string TokenType { get; set; }

        /// <summary>
        /// Gets the expires in the given number of seconds.
        /// </summary>
        /// <value>
        /// Expiration time in seconds
        /// </value>
        [JsonProperty("expires_in")] 
        public long ExpiresIn { get; set; }

        /// <summary>
        /// Gets or sets the scope.
        /// </summary>
        /// <value>
        /// The scope.
        /// </value>
        [JsonProperty("scope")]
        public string Scope { get; set; }

        /// <summary>
        /// Gets or sets the cookie token.
        /// </summary>
        /// <value>
        /// The cookie token.
        /// </value>
        public string CookieToken { get; set; }
    }

    /// <summary>
    /// Property names match the snake_case JSON keys exactly, so no JsonProperty attributes are
    /// needed. Renaming any of them stops that key from being read.
    /// </summary>
    public class Result
    {
        public string refresh_token { get; set; }

        public string access_token { get; set; }

        public string token_type { get; set; }

        /// <summary>
        /// These two are int here, unlike the long PlatformToken.ExpiresIn, so copying a
        /// PlatformToken value into them needs a narrowing cast.
        /// </summary>
        public int expires_in { get; set; }

        public int session_expires_in { get; set; }

        public string scope { get; set; }

        public string id_token { get; set; }
    }

    /// <summary>
    /// Response envelope around a Result. Members typed object accept whatever JSON value arrives
    /// without a fixed shape.
    /// </summary>
    public class Root
    {
        public bool success { get; set; }

        public Result Result { get; set; }

        public object Message { get; set; }

        public object MessageID { get; set; }

        public object Exception { get; set; }

        public object ErrorID { get; set; }

        public object ErrorCode { get; set; }

        public bool IsSoftError { get; set; }

        public object InnerExceptions { get; set; }
    }
}
