using System;
using System.Linq;

namespace Dratanor.ConnectionManager.SecretServer.Exceptions
{
    /// <summary>
    /// Derives from Exception directly, not ConnectionManagerException, so handlers of that base
    /// type do not catch it.
    /// </summary>
    public class EmptySlugException : Exception
    {
        public string SlugName { get; set; }

        /// <summary>
        /// User should not see any dialogs if user does not have access to secret or the secret removed from server.
        /// </summary>
        public EmptySlugException() : base()
        {
        }
    }
}
