/*
 * Reports an authentication failure, putting the given message and the server URL on separate
 * lines.
 */
using Dratanor.ConnectionManager.Common.Exceptions;

namespace Dratanor.ConnectionManager.SecretServer.Exceptions
{
    public class RequestAuthErrorException : ConnectionManagerException
    {
        public RequestAuthErrorException(string message, string secretServerUrl) : base($"Authentication error: {message}\n{secretServerUrl}")
        {
        }
    }
}
