/*
 * Contract for saving and loading Content with a password given on each call, without a
 * magic-number check.
 */
using System.Security;
using FileStorageContent = Dratanor.ConnectionManager.LocalStorage.Models.Content;

namespace LocalStorageServices
{
    internal interface IEncryptedContentStore
    {
        void Save(FileStorageContent content, string fileName, SecureString password);
        FileStorageContent Load(string fileName, SecureString password);
    }
}
