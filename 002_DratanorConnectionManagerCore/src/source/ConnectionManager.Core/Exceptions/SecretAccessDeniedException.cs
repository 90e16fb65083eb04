/*
 * Exception signalling that access to stored secrets was refused, always with the same fixed
 * message.
 */
using Dratanor.ConnectionManager.Common.Exceptions;

namespace Dratanor.ConnectionManager.Core.Exceptions
{
    public class SecretAccessDeniedException : ConnectionManagerException
    {
        public SecretAccessDeniedException() : base("Secrets Not Authorized") { }
    }
}
