/*
 * Cancellation caused by a refresh; catch blocks for OperationCanceledException also receive it.
 */
using System;

namespace Dratanor.ConnectionManager.SecretServer.Exceptions
{
    public class OperationCanceledByRefreshException : OperationCanceledException
    {
        public OperationCanceledByRefreshException()
        {
        }
    }
}
