/*
 * Holds only the error string of a failed token reply.
 */
namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    class TokenErrorResponse
    {
        public TokenErrorResponse()
        {
        }

        public string error { get; set; }
    }
}
