/*
 * Reports that the user confirmed deleting a repository's connection, putting the repository name,
 * unquoted, into the message.
 */
using Dratanor.ConnectionManager.Common.Exceptions;

namespace Dratanor.ConnectionManager.SecretServer.Exceptions
{
    public class ConnectionDeletedionConfirmedByUserException : ConnectionManagerException
    {
        public ConnectionDeletedionConfirmedByUserException(string repositoryName) :
            base($"Deleting confirmed by user for repository {repositoryName}")
        {
        }
    }
}
