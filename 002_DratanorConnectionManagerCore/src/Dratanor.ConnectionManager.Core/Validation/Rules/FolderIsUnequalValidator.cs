/*
 * Checks that a folder's name is not already used by the other folders under the same parent in
 * its secret repository, ignoring case. On the first call only, the repository is mapped to a view
 * model and connected, then kept on the instance. The list of sibling names can also be kept
 * between calls.
 */
using AutoMapper;
using Dratanor.ConnectionManager.Common.Interfaces.Repository;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;

namespace Dratanor.ConnectionManager.Core.Validation.Rules;

public class FolderIsUnequalValidator : IFolderIsUnequalValidator
{
    private readonly ISecretRepositoriesProvider _repositoriesProvider;
    private readonly IMapper _mapper;

    private RepositoryViewModel? _repositoryViewModel;
    private List<string>? _repositoryFolderNames;

    public FolderIsUnequalValidator(ISecretRepositoriesProvider repositoriesProvider, IMapper mapper)
    {
        _repositoriesProvider = repositoriesProvider;
        _mapper = mapper;
    }

    public async Task<bool> Validate(SecretFolder folder, bool useCachedSiblings)
    {
        // Without a repository id and a name, the folder can be neither looked up nor compared, so
        // the method throws rather than returning a result.
        if (folder is null || folder.SecretRepositoryId is not { } || string.IsNullOrEmpty(folder.Name)) throw new InvalidOperationException();

        if (_repositoryViewModel is null)
        {
            _repositoryViewModel = _mapper.Map<RepositoryViewModel>(_repositoriesProvider.GetRepository(folder.SecretRepositoryId));
            await _repositoryViewModel.ConnectToRepository();
        }

        // When useCachedSiblings is true and a list already exists, the previous call's names are
        // reused, even if this folder has a different parent.
        if (_repositoryFolderNames is null || !useCachedSiblings)
        {
            IEnumerable<SecretFolder> siblings;
            // With no parent id, the siblings come from the adapter's parameterless
            // GetChildFolders. Otherwise the parent folder is fetched first and its children are
            // listed.
            if (folder.ParentFolderId is null)
            {
                siblings = await _repositoryViewModel.Adapter.GetChildFolders();
            }
            else
            {
                var adapter = _repositoryViewModel.Adapter;

                var parent = await _repositoryViewModel.Adapter.GetFolder(folder.ParentFolderId);

                siblings = await adapter.GetChildFolders(parent);
            }

            _repositoryFolderNames = siblings.Select(x => x.Name.ToLowerInvariant()).ToList();
        }

        // Example: with existing names "prod" and "test", a folder named "Prod" returns false and
        // one named "Dev" returns true.
        return !_repositoryFolderNames.Contains(folder.Name.ToLowerInvariant());
    }
}
