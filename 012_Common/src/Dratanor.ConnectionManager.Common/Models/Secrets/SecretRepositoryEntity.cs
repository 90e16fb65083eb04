/*
 * Common base for items placed in a repository's folder tree. It holds the item id, the parent
 * folder and owning repository ids, the name and its folder and full paths, plus credentials and a
 * favorite flag.
 */
using Dratanor.ConnectionManager.Common.Models.Security;

namespace Dratanor.ConnectionManager.Common.Models
{
    public class SecretRepositoryEntity
    {
        public SecretRepositoryEntity()
        {

        }

        public string Id { get; set; }
        public string ParentFolderId { get; set; }
        public string SecretRepositoryId { get; set; }
        public string Name { get; set; }
        public string FolderPath { get; set; }
        public string FullPath { get; set; }
        public Credentials Credentials { get; set; }
        public bool IsFavorite { get; set; }
    }
}
