using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Services;
using Dratanor.ConnectionManager.Common.SidebarNodeViewModel;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Messages;
using Dratanor.ConnectionManager.Core.Services;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using Dratanor.ConnectionManager.Core.Utils;
using Dratanor.ConnectionManager.ExternalStorage;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace Dratanor.ConnectionManager.Core.ViewModels
{
    public sealed partial class RepositoriesViewModel : ViewModelBase<DummyRequest>
    {
        #region Private fields

#if CORE_DUPLICATE // field declared once: Dratanor.ConnectionManager/Apps/Core/ViewModels/RepositoriesViewModel.cs
        private readonly ISecretRepositoriesProvider secretRepositoriesProvider;
#endif

        #endregion

        #region Data for backward compatibility with legacy

#if CORE_DUPLICATE // field declared once: Dratanor.ConnectionManager/Apps/Core/ViewModels/RepositoriesViewModel.cs
        private Dictionary<string, RepositoryViewModel> repositoriesIndex;
#endif

        #endregion

        #region Private methods

        /* Prepare and load data */
        private async Task<List<RepositoryViewModel>> PrepareDataAsync()
        {
            var repositories = secretRepositoriesProvider.GetRepositories();
            var sortedRepositories = mapper.Map<IEnumerable<SecretRepository>, IEnumerable<RepositoryViewModel>>(repositories)
                .OrderBy(r => r.IsSecretServerRepository)
                .ThenBy(r => r.Name);
            var sortedRepositoryList = sortedRepositories.ToList();
            repositoriesIndex = sortedRepositoryList.ToDictionary(v => v.Id);
            var selectedRepository = sortedRepositoryList.FirstOrDefault(r => r.IsLocalRepository);
            if (selectedRepository != null)
            {
                secretRepositoriesProvider.GetRepository(selectedRepository.Id);
                var repository = selectedRepository.Repository;
                repository.IsLocked = false;
                secretRepositoriesProvider.UpdateRepository(repository);
                selectedRepository.IsLocked = false;
                await selectedRepository.ConnectToRepository();
                await selectedRepository.LoadFolderTreeFromRepository();
            }

            return sortedRepositoryList;
        }

        private async Task LoadDataAsync()
        {
            if (1 == Interlocked.CompareExchange(ref dataLoadFlag, 1, 0))
            {
                return;
            }

            List<RepositoryViewModel> repositoryViews = null;
            await Task.Run(async () => repositoryViews = await PrepareDataAsync());
            Repositories = new MvxObservableCollection<RepositoryViewModel>(repositoryViews
                .OrderByDescending(r => r.IsLocalRepository)
                .ThenBy(f => f.Name));
            var localRepository = repositoryViews.OrderByDescending(r => r.IsLocalRepository).FirstOrDefault();
            if (localRepository != null)
            {
                ExpandViewModelInTree(localRepository);
            }

            await navigationService.Navigate<ExplorerViewModel>();
            var message = new RepositoryFolderSelectedMessage(this, null, null, false, false);
            messenger.Publish(message, false);
            repositoryViews.ForEach(repositoryView => SubscribeToRepositoryEvents(repositoryView));
        }

        private async void OnMasterMenuItemSelected(MasterMenuItemSelectedMessage message)
        {
            var repositoryViewModel = message.RepositoryId == null ? null : repositoriesIndex[message.RepositoryId];
            if (repositoryViewModel != null)
            {
                SelectViewModelInTree(repositoryViewModel);
                await SelectNode(repositoryViewModel, false);
            }
            else
            {
                ClearSelectionInTree(message.SidebarNodeModel);
            }
        }

        #endregion

        #region Public async methods

        public async void GoToNextStepAsync()
        {
            // unlocking the app
            IsAppInLockedMode = false;
            await LoadDataAsync();
        }

        public async Task ImportFromFile(Common.Constants.ImportFileType type)
        {
            try
            {
                var selectedFolder = selectedNode as FolderViewModel;
                using AppWaitState waitState = await AppWaitState.CreateWaitState(appWaitStateManager);
                await ContentManager.ImportFile(selectedFolder?.SecretFolder, type);
            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch (Exception ex)
            {
                await errorProcessingManager.ShowErrorMessageToUser(localization.GetErrorMessageText("import_failed"));
                log.LogError("Unhandled exception in ImportFromFile: {Ex}", ex);
            }
        }

        #endregion
    }
}
