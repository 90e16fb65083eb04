/*
 * Signals that the user canceled connecting to a repository.
 */
using Dratanor.ConnectionManager.Common.Exceptions;

namespace Dratanor.ConnectionManager.SecretServer.Exceptions
{
    public class ConnectionCanceledByUserException : ConnectionManagerException
    {
        /// <summary>
        /// A null repositoryName interpolates as empty text, giving empty quotes in the message.
        /// </summary>
        public ConnectionCanceledByUserException(string repositoryName) :
            base($"Connection to '{repositoryName}' was canceled by user.")
        {
        }
    }
}
