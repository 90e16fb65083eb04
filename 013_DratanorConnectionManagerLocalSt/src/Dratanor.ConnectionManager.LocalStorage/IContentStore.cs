/*
 * Contract for saving and loading Content by file name, plus a check of whether a file carries the
 * format's magic number.
 */
using FileStorageContent = Dratanor.ConnectionManager.LocalStorage.Models.Content;

namespace LocalStorageServices
{
    internal interface IContentStore
    {
        void SaveContent(FileStorageContent content, string fileName);
        FileStorageContent LoadContent(string fileName);
        bool HasFileMagicNumber(string fileName);
    }
}
