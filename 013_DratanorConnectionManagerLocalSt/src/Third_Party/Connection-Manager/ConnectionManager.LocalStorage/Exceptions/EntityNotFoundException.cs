/*
 * Defines an exception whose message is always the fixed text "EntityNotFoundException", built on
 * ConnectionManagerException.
 */
using Dratanor.ConnectionManager.Common.Exceptions;

namespace Dratanor.ConnectionManager.LocalStorage.Exceptions
{
    public class EntityNotFoundException : ConnectionManagerException
    {
        public EntityNotFoundException() : base("EntityNotFoundException") { }
    }
}
