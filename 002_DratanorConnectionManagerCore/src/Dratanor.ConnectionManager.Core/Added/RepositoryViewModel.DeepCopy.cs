using System.Threading.Tasks;

namespace Dratanor.ConnectionManager.Core.ViewModels.Navigation
{
    public sealed partial class RepositoryViewModel
    {
        // A new view model of the same repository, connected and with its folder tree loaded
        // (the tree swaps it in when the repository is unlocked or its settings change).
        public async Task<RepositoryViewModel> DeepCopy()
        {
            var copy = _mapper.Map<RepositoryViewModel>(Repository);
            await copy.ConnectToRepository();
            await copy.LoadFolderTreeFromRepository();
            return copy;
        }
    }
}
