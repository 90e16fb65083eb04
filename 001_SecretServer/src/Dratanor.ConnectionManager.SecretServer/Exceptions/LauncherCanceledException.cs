using System;

namespace Dratanor.ConnectionManager.SecretServer.Exceptions
{
    /// <summary>
    /// To send notification that UI should be terminated because user has no possibility to launch repository.
    /// </summary>
    public class LauncherCanceledException : OperationCanceledException
    {
        /// <summary>
        /// Derives from OperationCanceledException, so handlers for cancellation also catch this
        /// one.
        /// </summary>
        public LauncherCanceledException(string message) : base(message)
        {
        }
    }
}
