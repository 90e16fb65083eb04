/*
 * Carries an error text from the server unchanged as the exception message.
 */
using Dratanor.ConnectionManager.Common.Exceptions;

namespace Dratanor.ConnectionManager.SecretServer.Exceptions
{
    public class ConnectionErrorFromServerException : ConnectionManagerException
    {
        public ConnectionErrorFromServerException(string message) : base(message)
        {
        }
    }
}
