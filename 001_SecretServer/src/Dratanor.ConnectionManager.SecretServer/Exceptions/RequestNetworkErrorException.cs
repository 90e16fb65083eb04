/*
 * A network error family: a base type built from a caught exception or from text, plus SSL and
 * timeout subtypes.
 */
using System;

namespace Dratanor.ConnectionManager.SecretServer.Exceptions
{
    public class RequestNetworkErrorException : Common.Exceptions.ConnectionManagerException
    {
        /// <summary>
        /// Keeps the caught exception as the inner exception and prefixes its message with "Network
        /// error: ".
        /// </summary>
        public RequestNetworkErrorException(System.Exception exception) : base($"Network error: {exception.Message}", exception)
        { }

        public RequestNetworkErrorException(string message) : base(message)
        { }

    }

    public class RequestNetworkSslException : RequestNetworkErrorException
    {
        public RequestNetworkSslException(string message) : base(message)
        { }
    }

    /// <summary>
    /// Catching RequestNetworkErrorException also catches this subtype and the SSL one.
    /// </summary>
    public class RequestNetworkTimeoutException : RequestNetworkErrorException
    {
        public RequestNetworkTimeoutException() : base("The request to the Dratanor Server has timed out.")
        {
        }
    }
}
