/*
 * Defines an exception whose message is "Failed to read file: " plus the name; FileHelper throws
 * it on short reads and read IOExceptions.
 */
using Dratanor.ConnectionManager.Common.Exceptions;

namespace Dratanor.ConnectionManager.LocalStorage.Exceptions
{
    public class StorageFileFailedToReadException : ConnectionManagerException
    {
        public StorageFileFailedToReadException(string fileName) : base("Failed to read file: " + fileName) { }
    }
}
