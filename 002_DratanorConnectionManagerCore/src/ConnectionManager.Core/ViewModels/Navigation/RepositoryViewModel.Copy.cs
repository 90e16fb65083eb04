using System.Threading.Tasks;
using AutoMapper;
using Dratanor.ConnectionManager.Common.Interfaces.Repository;
using Dratanor.ConnectionManager.Common.Models;
using DryIoc;
using MvvmCross;

namespace Dratanor.ConnectionManager.Core.ViewModels.Navigation
{
    public sealed partial class RepositoryViewModel
    {
        // The constructor RepositoryViewModelProfile maps a SecretRepository to (its ForCtorParam names; AutoMapper
        // refuses the profile without it); the scope and mapper come from the IoC provider as for the other view models.
        public RepositoryViewModel(string id, string name, bool isAutoload, bool isLocked, bool isUnlocking, SecretRepository repository)
            : this(Mvx.IoCProvider.Resolve<IResolverContext>(), Mvx.IoCProvider.Resolve<IMapper>())
        {
            Id = id;
            RepositoryId = id;
            Name = name;
            _isAutoload = isAutoload;
            _isLocked = isLocked;
            _isUnlocking = isUnlocking;
            _repository = repository;
        }

        // A new view model of the same repository as the provider now holds it (its changed settings), connected and with
        // its folder tree loaded (the tree swaps it in when the repository is unlocked or its settings change).
        public async Task<RepositoryViewModel> DeepCopy()
        {
            var copy = _mapper.Map<RepositoryViewModel>(_resolverScope.Resolve<ISecretRepositoriesProvider>().GetRepository(Id) ?? Repository);
            await copy.ConnectToRepository();
            await copy.LoadFolderTreeFromRepository();
            return copy;
        }
    }
}
