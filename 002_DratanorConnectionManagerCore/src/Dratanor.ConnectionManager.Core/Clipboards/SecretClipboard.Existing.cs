using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Models.SecretServerEntities;
// using Dratanor.ConnectionManager.Common.Models.ExternalStorage; (no part holds it; a namespace of this name would hide another one the file names)
// using Dratanor.ConnectionManager.Common.Models.WebPasswords; (no part holds it; a namespace of this name would hide another one the file names)
using SecretFolder = Dratanor.ConnectionManager.Common.Models.SecretFolder;

namespace Dratanor.ConnectionManager.Core.Clipboards;

internal partial class SecretClipboard
{
    /// <summary>
    /// Builds a tree from the Secret ServerNodes, this will create and populate all the ServerNodes of a repository
    /// This should be run on the same thread as processing the Node JSON
    /// </summary>
    /// <param name="repository">The repository to build the tree for</param>
    /// <returns>A task to await</returns>
    /// <exception cref="ArgumentNullException">No json was passed or repository was not set</exception>
    public async Task BuildSecretServerNodeTree(SecretRepositoryEntity repository)
    {
        // A null result stops the build before the cached entities or folders are touched.
        var json = await repository.DecryptNodeJson();

        if (json == null)
        {
            throw new ArgumentNullException(nameof(json));
        }
        
        var serverNodes = await GetServerFolders(json);
        var serverNodesOfType = serverNodes.ByTypeRaw<SecretServerNode>(serverNodes.Select(x => x.Id)).ToList();
        
        // On this throw, the entities and folders from the previous build stay in place.
        if (serverNodesOfType.IsNullOrEmpty())
        {
            throw new ArgumentNullException(nameof(serverNodesOfType));
        }
        
        _ssEntities = serverNodesOfType.Where(x => x is SecretSummaryEntity)
            .Cast<SecretSummaryEntity>()
            .ToList();
        // ToDictionary throws if two folder nodes share an Id.
        _ssFolders = serverNodesOfType.Where(x => x is SecretFolder)
            .ToDictionary(k => k.Id);

        // Runs only after both collections are replaced, so the hierarchy reflects the new nodes.
        BuildSecretServerHierarchy(repository.Id);
    }

    /// <summary>
    /// Updates the ServerNode Tree, this should be ran on the same thread as your Node request or fetch
    /// This just clears the ServerNodes, then rebuilds the Tree. This way we don't have to recreate new repository instances.
    /// </summary>
    /// <returns>A task to await</returns>
    /// <exception cref="ArgumentNullException">Can't update the tree if there are currently no ServerNodes</exception>
    public async Task UpdateSecretServerNodeTree(SecretRepositoryEntity repository)
    {
        // Needs an earlier successful build; an unset or empty entity list means there is nothing
        // to update.
        if (_ssEntities.IsNullOrEmpty())
        {
            throw new ArgumentNullException(nameof(_ssEntities));
        }

        // The old hierarchy is removed first, so if the rebuild throws, the repository is left
        // with no hierarchy.
        await RemoveServerHierarchy(repository.Id);
        await BuildSecretServerNodeTree(repository);
    }
}
