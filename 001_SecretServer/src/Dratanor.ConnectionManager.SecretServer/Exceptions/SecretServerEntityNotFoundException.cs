/*
 * Reports that a requested server entity could not be found, using a fixed message.
 */
using Dratanor.ConnectionManager.Common.Exceptions;
using System;

namespace Dratanor.ConnectionManager.SecretServer.Exceptions
{
    public class SecretServerEntityNotFoundException : ConnectionManagerException
    {
        public SecretServerEntityNotFoundException() : base("Secret Server entity was not found.")
        {
        }

        public DateTime? ExpirationDate { get; }
    }
}
