using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces.Repository;
using Dratanor.ConnectionManager.Common.Models;

namespace Dratanor.ConnectionManager.Core.Managers
{
    /// <summary>The content operations on a Secret Server vault (resolved by the explorer and RepositoryViewModel for remote repositories).</summary>
    public interface ISecretServerRepositoryContentManager : IRepositoryContentManager
    {
    }
}

namespace Dratanor.ConnectionManager.Core.Managers.Repositories
{
    /// <summary>
    /// Base of a repository's content operations. A Secret Server vault is changed in its own web pages
    /// (SecretServerRepositoryContentManager overrides what opens them); what it does not override is not possible there.
    /// </summary>
    internal abstract class RepositoryContentManagerBase : LocalRepositoryContentManager
    {
        protected RepositoryContentManagerBase(ISecretRepositoriesProvider secretRepositoriesProvider)
            : base(secretRepositoriesProvider)
        {
        }

        public override Task<IEnumerable<SecretRepositoryEntity>> CopyItems(SecretFolder destinationFolder, IEnumerable<SecretRepositoryEntity> items) => throw new NotSupportedException();

        public override Task<SecretFolder> CreateFolder(SecretFolder folder) => throw new NotSupportedException();

        public override Task<Secret> CreateSecret(Secret secret) => throw new NotSupportedException();

        public override Task DeleteItems(IEnumerable<SecretRepositoryEntity> items) => throw new NotSupportedException();

        public override Task<Secret> DuplicateSecret(Secret secret) => throw new NotSupportedException();

        public override Task<SecretFolder> EditFolder(SecretFolder folder) => throw new NotSupportedException();

        public override Task<SecretFolder> GetParentCredentialsInheritedFrom(SecretRepositoryEntity entity) => Task.FromResult<SecretFolder>(null);

        public override Task ImportFile(SecretFolder target, ImportFileType type) => throw new NotSupportedException();

        public override Task<Secret> LoadCredentialsToSecret(Secret secret) => Task.FromResult(secret);

        public override Task<IEnumerable<SecretRepositoryEntity>> MoveItems(SecretFolder destinationFolder, IEnumerable<SecretRepositoryEntity> items) => throw new NotSupportedException();
    }

    /// <summary>The obfuscator's string table as SecretServerRepositoryContentManager reads it.</summary>
    internal static class ObfuscatedStrings
    {
        internal static string Get(int offset) => A.c864de68df4cd3df2fa0aff28d28d2616.c2307e5884d02ae647a8821099679054b(offset);
    }
}
