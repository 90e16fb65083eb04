/*
 * Defines an exception whose message is always the fixed text
 * "InvalidStorageFileOrPasswordException", built on ConnectionManagerException.
 */
using Dratanor.ConnectionManager.Common.Exceptions;

namespace Dratanor.ConnectionManager.LocalStorage.Exceptions
{
    public class InvalidStorageFileOrPasswordException : ConnectionManagerException
    {
        public InvalidStorageFileOrPasswordException() : base("InvalidStorageFileOrPasswordException") { }
    }
}
