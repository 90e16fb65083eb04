/*
 * Defines an exception whose message is "Failed to write file: " plus the file name;
 * FileHelper.WriteAllText throws it when writing hits an IOException.
 */
using Dratanor.ConnectionManager.Common.Exceptions;

namespace Dratanor.ConnectionManager.LocalStorage.Exceptions
{
    public class StorageFileFailedToWriteException : ConnectionManagerException
    {
        public StorageFileFailedToWriteException(string fileName) : base("Failed to write file: " + fileName) { }
    }
}
