using System;

namespace Dratanor.ConnectionManager.Common.Exceptions
{
    /// <summary>
    /// Base of every exception the Connection Manager raises itself.
    /// </summary>
    public class ConnectionManagerException : Exception
    {
        public ConnectionManagerException()
        {
        }

        public ConnectionManagerException(string message) : base(message)
        {
        }

        public ConnectionManagerException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class FailedToConnectSessionException : ConnectionManagerException
    {
        public FailedToConnectSessionException(string message) : base(message)
        {
        }
    }

    public class TimeoutException : ConnectionManagerException
    {
        public TimeoutException(string message) : base(message)
        {
        }
    }

    public class FolderNotExistException : ConnectionManagerException
    {
        public FolderNotExistException(Models.SecretFolder folder) : base("Folder does not exist: " + folder?.Id)
        {
        }
    }

    public class SecretNotExistException : ConnectionManagerException
    {
        public SecretNotExistException(Models.Secret secret) : base("Secret does not exist: " + secret?.Id)
        {
        }
    }

    public class RepositoryNotExistException : ConnectionManagerException
    {
        public RepositoryNotExistException(Models.SecretRepository repository) : base("Repository does not exist: " + repository?.Id)
        {
        }
    }
}
