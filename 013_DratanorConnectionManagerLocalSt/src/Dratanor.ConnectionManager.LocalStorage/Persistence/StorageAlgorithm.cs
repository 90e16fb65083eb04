using AutoMapper;
using Dratanor.ConnectionManager.LocalStorage.Exceptions;
using Dratanor.ConnectionManager.LocalStorage.Models;
using LocalStorageServices;
using Newtonsoft.Json;

namespace Dratanor.ConnectionManager.LocalStorage.Persistence.Secrets
{
    /// <summary>
    /// The unencrypted store: repositories and recent secrets as JSON behind a magic number.
    /// It holds no local repository (an unencrypted store has no local secrets).
    /// </summary>
    internal class StorageAlgorithm : JsonSettingsBase, IContentStore
    {
        private const string MagicString = "CMUS";

        private readonly IMapper mapper;

        public StorageAlgorithm(IMapper mapper)
        {
            this.mapper = mapper;
        }

        public void SaveContent(Content content, string fileName)
        {
            var unencryptedContent = mapper.Map<Content, UnencryptedContent>(content);
            FileHelper.WriteAllText(fileName, MagicString + JsonConvert.SerializeObject(unencryptedContent, ContentSettings));
        }

        public Content LoadContent(string fileName)
        {
            var text = FileHelper.ReadAllText(fileName);
            if (!text.StartsWith(MagicString, StringComparison.Ordinal))
            {
                throw new StorageFileFailedToReadException(fileName);
            }

            var unencryptedContent = JsonConvert.DeserializeObject<UnencryptedContent>(text.Substring(MagicString.Length), ContentSettings);
            return mapper.Map<UnencryptedContent, Content>(unencryptedContent);
        }

        public bool HasFileMagicNumber(string fileName)
        {
            try
            {
                return FileHelper.ReadTextBlock(fileName, MagicString.Length) == MagicString;
            }
            catch (ConnectionManager.Common.Exceptions.ConnectionManagerException)
            {
                return false;
            }
        }
    }
}
