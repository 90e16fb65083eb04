/*
 * Declares a store that saves and loads a whole Content object in the given data format. Save and
 * Load take no file or password, so FileName and Password must be set beforehand.
 */
using SecureString = System.Security.SecureString;
using System.Security;
using FileStorageContent = Dratanor.ConnectionManager.LocalStorage.Models.Content;
using Dratanor.ConnectionManager.Common.Constants;

namespace LocalStorageServices
{
    internal interface ContentStore
    {
        DataFormatType DataFormatType { get; set; }
        SecureString Password { get; set; }
        string FileName { get; set; }

        void Save(FileStorageContent content);
        FileStorageContent Load();
    }
}
