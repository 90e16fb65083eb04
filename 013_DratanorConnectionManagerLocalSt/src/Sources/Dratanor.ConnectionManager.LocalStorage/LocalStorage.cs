/*
 * Copies and clones storage models with AutoMapper, picking the concrete mapping from each
 * object's Type value: repositories are Local or SecretServer, secrets are Rdp or Ssh, and any
 * other value throws InvalidOperationException. The copy methods write into an existing target of
 * the same Type, while MapSecret builds a new instance. The remaining members are one-line aliases
 * forwarding to these helpers or to index and mapping methods elsewhere in the class.
 */
using System;
using System.Threading.Tasks;
using AutoMapper;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.ExtensionsTools;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.LocalStorage;

namespace LocalStorageServices
{
    partial class LocalStorageService : ILocalStorage
    {
        /// <summary>
        /// Writes onto the existing target instead of returning a new object; the Type check comes
        /// first because the switch reads only the source's Type.
        /// </summary>
        private void CopyRepository(SecretRepository source, SecretRepository target)
        {
            if (source.Type != target.Type)
            {
                throw new InvalidOperationException();
            }

            switch (source.Type)
            {
                case SecretRepositoryType.Local:
                    mapper.Map(source as LocalRepository, target as LocalRepository);
                    return;

                case SecretRepositoryType.SecretServer:
                    mapper.Map(source as SecretServerRepository, target as SecretServerRepository);
                    return;

                default:
                    throw new InvalidOperationException();
            }
        }


        /// <summary>
        /// Map&lt;T, T&gt; with a single argument creates a new destination object, so the caller
        /// gets a separate copy rather than the passed instance.
        /// </summary>
        private Secret MapSecret(Secret secret)
        {
            switch (secret.Type)
            {
                case SecretType.Rdp:
                    return mapper.Map<RdpSecret, RdpSecret>(secret as RdpSecret);

                case SecretType.Ssh:
                    return mapper.Map<SshSecret, SshSecret>(secret as SshSecret);

                default:
                    throw new InvalidOperationException();
            }
        }


        /// <summary>
        /// Same rule as CopyRepository: Types must match and the target's properties are
        /// overwritten in place.
        /// </summary>
        private void CopySecretProperties(Secret source, Secret target)
        {
            if (source.Type != target.Type)
            {
                throw new InvalidOperationException();
            }

            switch (source.Type)
            {
                case SecretType.Rdp:
                    mapper.Map(source as RdpSecret, target as RdpSecret);
                    return;

                case SecretType.Ssh:
                    mapper.Map(source as SshSecret, target as SshSecret);
                    return;

                default:
                    throw new InvalidOperationException();
            }
        }


        private async Task InitializeAsync()
        {
            // ConfigureAwait(false) lets the continuation run without returning to the caller's
            // synchronization context.
            await SaveAsync(false).ConfigureAwait(false);
        }


        private SecretRepository ResolveRepository(SecretRepository repository)
            => MapRepository(repository);


        private Secret ConvertSecret(Secret secret)
            => MapSecret(secret);


        /// <summary>
        /// ConvertSecret, ConvertSecretCopy and ConvertSecretModel behave identically, each
        /// returning a fresh copy from MapSecret.
        /// </summary>
        private Secret ConvertSecretCopy(Secret secret)
            => MapSecret(secret);


        private SecretRepository ConvertRepository(SecretRepository repository)
            => MapRepository(repository);


        private SecretRepositoryEntity ConvertRepositoryEntity(SecretRepositoryEntity entity)
            => MapEntity(entity);


        private void ProcessRepository(SecretRepository repository)
            => AddRepositoryToIndexes(repository);


        /// <summary>
        /// TryAdd keeps any entry already stored under the same storage key and its result is
        /// ignored, so a duplicate is dropped silently.
        /// </summary>
        private void AddRecentSecretToIndex(RecentSecret recentSecret)
            => recentSecrets.TryAdd(recentSecret.GetStorageKey(), recentSecret);


        private void ProcessFolder(SecretFolder folder)
            => AddFolderToIndexes(folder);


        private void ProcessSecret(Secret secret)
            => AddSecretToIndexes(secret);


        private SecretRepository ConvertRepositoryModel(SecretRepository repository)
            => PrepareRepository(repository);


        private Secret ConvertSecretModel(Secret secret)
            => MapSecret(secret);
    }
}
