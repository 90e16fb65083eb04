/*
 * Defines an exception whose message puts "File access denied: " before the file name; FileHelper
 * throws it on UnauthorizedAccessException.
 */
using Dratanor.ConnectionManager.Common.Exceptions;

namespace Dratanor.ConnectionManager.LocalStorage.Exceptions
{
    public class StorageFileAccessDeniedException : ConnectionManagerException
    {
        public StorageFileAccessDeniedException(string fileName) : base("File access denied: " + fileName) { }
    }
}
