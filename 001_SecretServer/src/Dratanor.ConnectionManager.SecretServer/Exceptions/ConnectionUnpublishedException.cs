/*
 * Reports that a repository's connection was unpublished, quoting the repository name in the
 * message.
 */
using Dratanor.ConnectionManager.Common.Exceptions;

namespace Dratanor.ConnectionManager.SecretServer.Exceptions
{
    public class ConnectionUnpublishedException : ConnectionManagerException
    {
        public ConnectionUnpublishedException(string repositoryName) :
            base($"Connection to '{repositoryName}' was unpublished.")
        {
        }
    }
}
