/*
 * Defines an exception that puts the file name in its message; FileHelper throws it for a missing
 * file or a missing directory, on reads and writes.
 */
using Dratanor.ConnectionManager.Common.Exceptions;

namespace Dratanor.ConnectionManager.LocalStorage.Exceptions
{
    public class StorageFileNotFoundException : ConnectionManagerException
    {
        public StorageFileNotFoundException(string fileName) : base("Storage file (" + fileName + ") not found") { }
    }
}
