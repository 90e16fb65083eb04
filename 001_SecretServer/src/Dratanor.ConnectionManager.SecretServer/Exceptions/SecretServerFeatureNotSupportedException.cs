/*
 * Reports that the server lacks a requested feature, with a fixed message asking the user to
 * upgrade.
 */
using Dratanor.ConnectionManager.Common.Exceptions;

namespace Dratanor.ConnectionManager.SecretServer.Exceptions
{
    public class SecretServerFeatureNotSupportedException : ConnectionManagerException
    {
        public SecretServerFeatureNotSupportedException() : base("Requested Secret Server feature is not supported in this version. Please upgrade to the latest.")
        {
        }
    }
}
