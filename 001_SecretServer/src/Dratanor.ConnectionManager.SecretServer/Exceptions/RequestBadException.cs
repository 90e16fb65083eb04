/*
 * Wraps a bad-request response from the server and keeps the whole response object for handlers.
 */
using Dratanor.ConnectionManager.Common.Exceptions;
using Dratanor.ConnectionManager.SecretServer.Models.SecretServer;

namespace Dratanor.ConnectionManager.SecretServer.Exceptions
{
    public class RequestBadException : ConnectionManagerException
    {
        /// <summary>
        /// Reads the response's Message, so a null response throws before the base constructor
        /// runs.
        /// </summary>
        public RequestBadException(BadRequestResponse badRequestResponse) : base($"Bad request error.\n\n{badRequestResponse.Message}")
        {
            BadRequestResponse = badRequestResponse;
        }
        public BadRequestResponse BadRequestResponse { get; private set; }
    }
}
