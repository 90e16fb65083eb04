using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;

namespace Dratanor.ConnectionManager.Core.ViewModels
{
    /// <summary>
    /// Helpers the RepositoriesViewModel parts call and no part holds, written from their callers.
    /// </summary>
    public sealed partial class RepositoriesViewModel
    {
        // How long ExpandAllAction waits for the bulk open of the folder's connections.
        private static readonly TimeSpan OpenConnectionsTimeout = TimeSpan.FromMinutes(1);

        // Reloads a repository's folder tree, or one folder's, through the part's Refresh overloads; the local store keeps
        // no folder cache to refresh (its adapter refuses RefreshFoldersCache), its tree is read again.
        private async Task RefreshRepository(RepositoryEntityViewModel node)
        {
            var repository = node as RepositoryViewModel ?? repositoriesIndex[node.RepositoryId];
            if (repository.IsLocalRepository)
            {
                if (node is FolderViewModel localFolder)
                    repository.UpdateModelByUpdatingFolder(localFolder, await repository.LoadFolderTreeFromRepository(localFolder.Id));
                else
                    await repository.LoadFolderTreeFromRepository();
            }
            else if (node is FolderViewModel folder)
                await Refresh(repository, folder);
            else
                await Refresh(repository);

            // the explorer shows the refreshed node's content again
            if (node == selectedNode)
                await SelectNode(node, true);
        }

        // Favorites the selected node(s); with allowFolderOnly a selected repository is left as it is.
        private async Task Favorite(bool allowFolderOnly)
        {
            if (allowFolderOnly && selectedNode is not FolderViewModel)
            {
                return;
            }

            await FavoriteSelectedNodes(true);
        }

        private Task ConnectToSecrets(List<Secret> secrets) => sessionManager.BulkOpenSessions(secrets);

        // The tree's commands follow a repository's lock state.
        private void SubscribeToRepositoryEvents(RepositoryViewModel repositoryView)
        {
            repositoryView.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == nameof(RepositoryViewModel.IsLocked) || args.PropertyName == nameof(RepositoryViewModel.IsUnlocking))
                {
                    UpdateCommands();
                }
            };
        }

        // The folders' view models as their repository now holds them.
        private async Task<List<FolderViewModel>> GetModelForFolders(RepositoryViewModel repository, List<FolderViewModel> folders)
        {
            var models = new List<FolderViewModel>();
            foreach (var folder in folders)
            {
                models.Add(await repository.GetFolderFormRepository(folder.Id));
            }

            return models;
        }
    }
}
