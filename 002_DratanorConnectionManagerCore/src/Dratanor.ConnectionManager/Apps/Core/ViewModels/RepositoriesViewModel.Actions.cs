using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Messages;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Constants;
using Dratanor.ConnectionManager.Core.Messages;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using Microsoft.Extensions.Logging;

namespace Dratanor.ConnectionManager.Core.ViewModels
{
    /// <summary>
    /// The handlers RepositoriesViewModel's constructor wires and no part holds, written from the commands they serve
    /// (the tree's selected node is a repository or a folder; a folder's changes go through its repository's content manager).
    /// </summary>
    public sealed partial class RepositoriesViewModel
    {
        private FolderViewModel SelectedFolder => selectedNode as FolderViewModel;

        private RepositoryViewModel SelectedRepository => selectedNode is FolderViewModel folder
            ? repositoriesIndex[folder.RepositoryId]
            : selectedNode as RepositoryViewModel;

        private async void ViewLoadedAction(object parameter)
        {
            if (configurationManager.IsConfigurationUnlocked)
            {
                await RunAction(nameof(ViewLoadedAction), LoadDataAsync);
            }
        }

        private async void DeleteFolderAction()
        {
            var folder = SelectedFolder;
            var repository = SelectedRepository;
            await RunAction(nameof(DeleteFolderAction), async () =>
            {
                await ContentManager.DeleteItems(new List<SecretRepositoryEntity> { folder.SecretFolder });
                repository.UpdateModelByDeletingFolder(folder.Id);
                await SelectNode(repository.GetParentViewModel(folder) ?? (RepositoryEntityViewModel)repository, false);
            });
        }

        private async void CreateSshSecretAction()
        {
            await CreateSecret(new SshSecret());
        }

        private async void UnlockRepositoryAction()
        {
            await RunAction(nameof(UnlockRepositoryAction), () => configurationManager.UnlockRepository(SelectedRepository.Id));
        }

        private void RefreshRepositoryAction()
        {
            messenger.Publish(new ExplorerFolderRefreshedMessage(this, SelectedRepository.Id, SelectedFolder?.Id));
        }

        // The dragged item (or items) moved into the selected node: a folder, or the repository's root.
        private async void MoveToSelectedAction(object content)
        {
            var destination = SelectedFolder;
            var items = (content as List<RepositoryEntityViewModel> ?? new List<RepositoryEntityViewModel> { content as RepositoryEntityViewModel })
                .Where(item => item != null && item != destination)
                .Select(item => item.Entity)
                .ToList();
            await RunAction(nameof(MoveToSelectedAction), async () =>
            {
                // the moved folders leave their old place in the tree and show under the destination, as a cut and paste does
                var moved = await ContentManager.MoveItems(destination?.SecretFolder, items);
                await ApplyChangesInFolders(new ExplorerBulkCommandCompletedMessage(this, SelectedRepository.Id, ItemCommandType.Cut)
                {
                    DeletedFolders = items.OfType<SecretFolder>().ToList(),
                    AddedOrUpdatedFolders = moved.OfType<SecretFolder>().ToList()
                });
            });
        }

        private async void EditFolderAction()
        {
            var folder = SelectedFolder;
            await RunAction(nameof(EditFolderAction), async () =>
            {
                var edited = await ContentManager.EditFolder(folder.SecretFolder);
                if (edited != null)
                {
                    await AddOrUpdateFolder(SelectedRepository, edited);
                }
            });
        }

        private async void ConnectAction()
        {
            var folder = SelectedFolder;
            await RunAction(nameof(ConnectAction), async () =>
            {
                var secrets = await ContentManager.GetSecretsInFolder(folder.SecretFolder);
                await sessionManager.BulkOpenSessions(secrets);
            });
        }

        private async void CreateSshGroupAction()
        {
            var folder = SelectedFolder;
            await RunAction(nameof(CreateSshGroupAction), async () =>
            {
                var secrets = await ContentManager.GetSecretsInFolder(folder.SecretFolder);
                await secretGroupManager.OpenSshGroup(secrets.Where(secret => secret.Type == SecretType.Ssh), folder.Name);
            });
        }

        private async void ExplorerFolderCreatedAction(ExplorerFolderCreatedMessage message)
        {
            if (repositoriesIndex != null && repositoriesIndex.TryGetValue(message.RepositoryId, out var repository))
            {
                await RunAction(nameof(ExplorerFolderCreatedAction), async () =>
                {
                    var folder = await repository.GetFolderFormRepository(message.FolderId);
                    await AddOrUpdateFolder(repository, folder.SecretFolder);
                });
            }
        }

        private async Task RunAction(string name, Func<Task> action)
        {
            try
            {
                await action();
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
                log.LogError("Unhandled exception in {Action}: {Ex}", name, ex);
            }
        }
    }
}
