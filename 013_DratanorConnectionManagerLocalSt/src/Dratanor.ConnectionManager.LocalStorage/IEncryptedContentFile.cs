/*
 * Contract for password-protected Content files, where the file name and password are passed on
 * each call. CheckFileMagicNumber tests a file's format marker without a password.
 */
using System.Security;
using Dratanor.ConnectionManager.LocalStorage.Models;
using FileStorageContent = Dratanor.ConnectionManager.LocalStorage.Models.Content;

namespace LocalStorageServices
{
    internal interface IEncryptedContentFile
    {
        void Save(FileStorageContent content, string fileName, SecureString password);
        FileStorageContent Load(string fileName, SecureString password);
        bool CheckFileMagicNumber(string fileName);
    }
}
