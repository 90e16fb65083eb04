/*
 * Uses the given version string as its entire message, with no added wording.
 */
using Dratanor.ConnectionManager.Common.Exceptions;

namespace Dratanor.ConnectionManager.SecretServer.Exceptions
{
    public class SecretServerVersionException : ConnectionManagerException
    {
        public SecretServerVersionException(string version) : base(version)
        {
        }
    }
}
