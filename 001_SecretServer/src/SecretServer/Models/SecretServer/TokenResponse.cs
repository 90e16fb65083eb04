/*
 * Token reply shape that uses the snake_case keys of OAuth 2.0 token responses: access and refresh
 * tokens, token type, expires_in lifetime, and error fields.
 */
namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    class TokenResponse
    {

        public TokenResponse()
        {
        }

        public string access_token { get; set; }

        public string token_type { get; set; }

        public long expires_in { get; set; }

        public string refresh_token { get; set; }

        public string error { get; set; }

        public string error_description { get; set; }
    }
}
