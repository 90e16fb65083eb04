using System.Security;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.LocalStorage.Models;
using LocalStorageServices;

namespace Dratanor.ConnectionManager.LocalStorage.Persistence
{
    /// <summary>
    /// The content store the facade configures: saves and loads the local storage file in the
    /// current data format (encrypted "CMES" file, unencrypted file, or the older encrypted
    /// file without magic number, read while the format is still Unknown).
    /// </summary>
    internal class StoragePersistenceStrategy : ContentStore
    {
        private readonly IEncryptedContentFile encryptedContentFile;
        private readonly IEncryptedContentStore legacyEncryptedContentStore;
        private readonly IContentStore contentStore;

        public StoragePersistenceStrategy(IEncryptedContentFile encryptedContentFile, IEncryptedContentStore legacyEncryptedContentStore, IContentStore contentStore)
        {
            this.encryptedContentFile = encryptedContentFile;
            this.legacyEncryptedContentStore = legacyEncryptedContentStore;
            this.contentStore = contentStore;
        }

        public DataFormatType DataFormatType { get; set; }

        public SecureString Password { get; set; }

        public string FileName { get; set; }

        public void Save(Content content)
        {
            switch (DataFormatType)
            {
                case DataFormatType.EncryptedJson:
                    encryptedContentFile.Save(content, FileName, Password);
                    break;
                case DataFormatType.UnencryptedJson:
                    contentStore.SaveContent(content, FileName);
                    break;
                case DataFormatType.Unknown:
                    legacyEncryptedContentStore.Save(content, FileName, Password);
                    break;
                default:
                    throw new InvalidOperationException();
            }
        }

        public Content Load()
        {
            switch (DataFormatType)
            {
                case DataFormatType.EncryptedJson:
                    return encryptedContentFile.Load(FileName, Password);
                case DataFormatType.UnencryptedJson:
                    return contentStore.LoadContent(FileName);
                case DataFormatType.Unknown:
                    return legacyEncryptedContentStore.Load(FileName, Password);
                default:
                    throw new InvalidOperationException();
            }
        }
    }
}
