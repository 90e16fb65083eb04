/*
 * Reports a server-side failure, prefixing the given message with advice to check the server's
 * Site Events.
 */
using Dratanor.ConnectionManager.Common.Exceptions;

namespace Dratanor.ConnectionManager.SecretServer.Exceptions
{
    public class RequestInternalServerErrorException : ConnectionManagerException
    {
        public RequestInternalServerErrorException(string message) : base($"Please refer to the Site Events in the Secret Server to get more details.\n\n{message}")
        {

        }
    }
}
