/*
 * A folder node in a repository's tree. Equals matches repository, id, parent, name and both
 * paths, so IsEmpty, Credentials and IsFavorite do not affect equality.
 */
using System;

namespace Dratanor.ConnectionManager.Common.Models
{
    public class SecretFolder : SecretRepositoryEntity, IEquatable<SecretFolder>
    {
        public SecretFolder() : base()
        {
        }

        public bool IsEmpty { get; set; }

        public bool Equals(SecretFolder other)
        {
            return SecretRepositoryId == other.SecretRepositoryId && Id == other.Id && ParentFolderId == other.ParentFolderId && Name == other.Name && FolderPath == other.FolderPath && FullPath == other.FullPath;
        }
    }
}
