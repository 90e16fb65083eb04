/*
 * Nested scope classes each hold the inputs for one secret-repository operation and run it through
 * an ISecretRepositoryAdapter, keeping the adapter's result in their own fields. A caller must set
 * a scope's public fields, Adapter included, before calling its method, because nothing here
 * checks them for null. UpdateSecretScope works through a SecretsScope, using that scope's Adapter
 * and adding to its ResultEntities list, so that list must be created beforehand.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Interfaces.Repository;
using Dratanor.ConnectionManager.Common.Models;

namespace A
{
    partial class SecretRepositoryOperations : cc1be1dab4fe9d843a7c22a9e686e7c50
    {
        private sealed partial class CopyItemsScope
        {
            /// <summary>
            /// Copies the source items and keeps the copied entities.
            /// </summary>
            internal async Task CopyItems()
            {
                var copiedItems = await Adapter.CopyItems(SourceItems, Destination);
                // ToList turns the adapter's result into a new list that replaces any earlier
                // ResultEntities.
                ResultEntities = copiedItems.ToList();
            }
        }

        private sealed class DeleteItemsScope
        {
            public List<SecretRepositoryEntity> ItemsToDelete;
            public ISecretRepositoryAdapter Adapter;

            internal async Task DeleteItems()
            {
                await Adapter.DeleteItems(ItemsToDelete);
            }
        }

        private sealed class CreateFolderScope
        {
            public ISecretRepositoryAdapter Adapter;
            public SecretFolder NewFolder;

            internal async Task<SecretFolder> CreateFolder()
            {
                // NewFolder is overwritten with the folder the adapter returns, so after the call
                // it holds the created folder rather than the input.
                NewFolder = await Adapter.CreateFolder(NewFolder).ConfigureAwait(false);
                return NewFolder;
            }
        }

        private sealed class UpdateFolderScope
        {
            public ISecretRepositoryAdapter Adapter;
            public SecretFolder Folder;

            internal async Task<SecretFolder> UpdateFolder()
            {
                // Folder is replaced by the adapter's returned folder, so the field and the return
                // value agree.
                Folder = await Adapter.UpdateFolder(Folder).ConfigureAwait(false);
                return Folder;
            }
        }

        private sealed class SecretsScope
        {
            public SecretRepositoryEntity ReferenceEntity;
            public List<Secret> CollectedSecrets;
            public List<SecretRepositoryEntity> ResultEntities;
            public ISecretRepositoryAdapter Adapter;

            /// <summary>
            /// Checks the secrets parent.
            /// </summary>
            /// <param name="entity">The Secret to check.</param>
            /// <returns>If the Secret is inside the same Folder as the reference entity.</returns>
            internal bool HasSameParentFolder(SecretRepositoryEntity entity)
            {
                // ReferenceEntity must be set first, or this throws.
                return entity.ParentFolderId == ReferenceEntity.ParentFolderId;
            }

            /// <summary>
            /// Adds a Secret to the collected secrets list.
            /// </summary>
            /// <param name="secret">The Secret to add.</param>
            /// <returns>The added Secret.</returns>
            internal SshSecret AddSecret(SshSecret secret)
            {
                // Returns the same instance so the call can sit inside a projection while it
                // collects.
                CollectedSecrets.Add(secret);
                return secret;
            }
        }

        private sealed class UpdateSecretScope
        {
            public Secret Secret;
            public SecretsScope Scope;

            /// <summary>
            /// Updates a Secret and adds it to the List.
            /// </summary>
            internal async Task UpdateSecret()
            {
                var resultEntities = Scope.ResultEntities;
                // If the update throws, nothing is added to ResultEntities.
                var updatedSecret = await Scope.Adapter.UpdateSecret(Secret).ConfigureAwait(false);
                resultEntities.Add(updatedSecret);
            }
        }

        private sealed partial class SecretFolderScope
        {
            public SecretFolder Folder;
            /// <summary>
            /// Links to the SecretsScope whose collected lists this folder scope shares.
            /// </summary>
            public SecretsScope ParentScope;
        }
    }
}
