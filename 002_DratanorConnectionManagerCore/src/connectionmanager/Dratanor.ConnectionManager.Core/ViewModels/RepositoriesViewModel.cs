/*
 * Keeps a tree of repositories and folders in step with messenger events and with the user's
 * selection. `Repositories` and `repositoriesIndex` hold the same repository view models, so each
 * handler that rebuilds a repository from the provider swaps the new instance into both. The
 * selection state (`selectedNode`, `selectedItems`, `ignoreSelection`) decides which items bulk
 * commands act on and whether commands can run. `SelectFolderAction` sets `SelectedNode` and then
 * calls `UpdateCommands`, so the can-execute checks see the new node. Tree selection and expansion
 * are not done here but requested from the view through interactions.
 */
using AutoMapper;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using MvvmCross.Plugin.Messenger;
using Dratanor.ConnectionManager.Common.Providers;
using Dratanor.ConnectionManager.Core.Dialogs;
using Dratanor.ConnectionManager.Core.Interactions;
using Dratanor.ConnectionManager.Core.Messages;
using Dratanor.ConnectionManager.Core.Utilities;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using Dratanor.ConnectionManager.Common.Constants;
// using Dratanor.ConnectionManager.Common.Dialogs.Implementations.Result; (no part holds it; a namespace of this name would hide another one or a type the file names)
using Dratanor.ConnectionManager.Common.Exceptions;
using Dratanor.ConnectionManager.Common.Interfaces.Providers;
using Dratanor.ConnectionManager.Common.Interfaces.Repository;
using Dratanor.ConnectionManager.Common.Interfaces.ServiceFactories;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Models.ServiceHostResponseModels;
// using Dratanor.ConnectionManager.Common.Models.WebPasswords; (no part holds it; a namespace of this name would hide another one the file names)
using Dratanor.ConnectionManager.Common.Utils;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Helpers;
using Dratanor.ConnectionManager.SecretServer.Messages;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Common.Messages;
using Dratanor.ConnectionManager.Common.Interfaces;
using Microsoft.Extensions.Logging;

namespace Dratanor.ConnectionManager.Core.ViewModels
{
	public sealed partial class RepositoriesViewModel : ViewModelBase<DummyRequest>
	{
		/// <summary>
		/// Returns the entities and their view models for a bulk command. When a node is selected
		/// and `ignoreSelection` is set, both lists hold only that node. Otherwise the entities
		/// come from `selectedItems`, or an empty list if it is null or empty, while the view-model
		/// list is `selectedItems` as it stands.
		/// </summary>
		public Tuple<List<SecretRepositoryEntity>, List<RepositoryEntityViewModel>> GetItemsForBulkCommand()
		{
			var itemsSource = selectedItems;
			List<SecretRepositoryEntity> items;

			if (selectedNode is not null && ignoreSelection)
			{
				itemsSource = new List<RepositoryEntityViewModel> { selectedNode };
				items = new List<SecretRepositoryEntity> { selectedNode.Entity };
			}
			else
			{
				items = selectedItems.IsNullOrEmpty()
					? new List<SecretRepositoryEntity>()
					: selectedItems.Select(m => m.Entity).ToList();
			}

			return new Tuple<List<SecretRepositoryEntity>, List<RepositoryEntityViewModel>>(items, itemsSource);
		}

		private void ExplorerFolderDeletedAction(ExplorerFolderDeletedMessage message)
		{
			// The lookup by repository id expects the repository to be in the index; the folder
			// removal itself is left to that repository view model.
			repositoriesIndex[message.RepositoryId].UpdateModelByDeletingFolder(message.FolderId);
		}

		private void FocusChangedAction(bool isFocus)
		{
			// On gaining focus this view model puts its commands into the shared slots. On losing
			// focus all six slots are set to null, so none of this view's commands stay in them.
			if (isFocus)
			{
				sharedCommands.CreateFolderCommand = CreateFolderCommand;
				sharedCommands.DeleteSelectedItemCommand = DeleteFolderCommand;
				sharedCommands.CutCommand = CutCommand;
				sharedCommands.CopyCommand = CopyCommand;
				sharedCommands.PasteCommand = PasteCommand;
				sharedCommands.CreateSecretCommand = CreateSecretCommand;
			}
			else
			{
				sharedCommands.CreateFolderCommand = null;
				sharedCommands.DeleteSelectedItemCommand = null;
				sharedCommands.CutCommand = null;
				sharedCommands.CopyCommand = null;
				sharedCommands.PasteCommand = null;
				sharedCommands.CreateSecretCommand = null;
			}
		}

		#region Local storage

		private void LocalStorageUnloadedAction(LocalStorageUnloadedMessage obj)
		{
			// Locks the app, resets `dataLoadFlag` to 0 and empties the tree. A folder-selected
			// message with null repository and folder ids is then published to clear the selection
			// for listeners.
			IsAppInLockedMode = true;
			dataLoadFlag = 0;
			Repositories = new MvxObservableCollection<RepositoryViewModel>();
			var m = new RepositoryFolderSelectedMessage(this, null, null, false, false);
			messenger.Publish(m);
		}

		private void SigninCanceledAction(SigninCanceledMessage obj)
		{
			IsAppInLockedMode = true;
		}

		#endregion

		#region Selections

		private void SelectViewModelInTree(FolderViewModel model)
		{
			// Sends the folder's parents, taken from its repository, along with the folder so the
			// view gets the path down to the node.
			var request = new SelectTreeViewNodeRequest
			{
				NodeViewModel = model,
				ParentModels = repositoriesIndex[model.RepositoryId].GetParents(model),
			};

			SelectTreeViewNodeInteraction.Raise(request);
		}

		private void ExpandViewModelInTree(FolderViewModel model)
		{

			var request = new ExpandTreeViewNodeRequest
			{
				NodeViewModel = model,
				ParentModels = repositoriesIndex[model.RepositoryId].GetParents(model),
			};
			ExpandTreeViewNodeInteraction.Raise(request);

		}

		private void ClearSelectionInTree(Type model)
		{
			// Only raised when a node is selected, since the request clears that node's selection
			// in favour of the given sidebar type.
			if (selectedNode != null)
			{
				var request = new SelectTreeViewNodeRequest
				{
					NodeViewModel = selectedNode,
					SidebarNodeModel = model,
					ClearSelection = true,
				};

				SelectTreeViewNodeInteraction.Raise(request);
			}
		}

		private void SelectViewModelInTree(RepositoryViewModel model)
		{
			var request = new SelectTreeViewNodeRequest
			{
				NodeViewModel = model,
			};

			SelectTreeViewNodeInteraction.Raise(request);
		}

		private void ExpandViewModelInTree(RepositoryViewModel model)
		{

			var request = new ExpandTreeViewNodeRequest
			{
				NodeViewModel = model,
			};
			ExpandTreeViewNodeInteraction.Raise(request);
		}

		#endregion

		#region Secret server repository actions

		private void RepositoryLockedAction(RepositoryLockedMessage message)
		{
			var repository = repositoriesIndex[message.RepositoryId];
			
			// Rebuilds the repository view model from the provider and swaps it in at the old
			// instance's position. `IndexOf` needs the old instance, so the list is updated before
			// the index entry is replaced.
			var newRepository = mapper.Map<RepositoryViewModel>(secretRepositoriesProvider.GetRepository(repository.Id));

			Repositories[Repositories.IndexOf(repository)] = newRepository;
			repositoriesIndex[newRepository.Id] = newRepository;
			
			var defaultItem = repositoriesIndex.Values.Where(r => r.IsLocalRepository).FirstOrDefault();
			if (defaultItem != null)
			{
				// if repository has been removed need to update selection
				SelectViewModelInTree(defaultItem);
			}
		}

		private void RepositoryUnlockingStartedAction(RepositoryUnlockingStartedMessage message)
		{
			// The view model from the index is the one held in `Repositories`, so flagging it here
			// and flagging the list item below change the same object.
			var repository = repositoriesIndex[message.RepositoryId];
			repository.IsUnlocking = true;

			// On Mac update repo model directly to avoid UI freezing when master password prompt appears synchronously
			if (appSettings.IsMacApp)
			{
				Repositories[Repositories.IndexOf(repository)] = repository;
			}
			else
			{
				Repositories[Repositories.IndexOf(repository)].IsUnlocking = true;
			}
		}

		private void RepositoryUnlockingCanceledAction(RepositoryUnlockingCanceledMessage message)
		{
			var model = repositoriesIndex[message.RepositoryId];
			var repository = mapper.Map<RepositoryViewModel>(secretRepositoriesProvider.GetRepository(model.Id));
			// `SelectedNode` is read before the swap because it may still point at the old
			// instance. The id check below then reselects the rebuilt repository.
			var currentFolder = SelectedNode;
			Repositories[Repositories.IndexOf(model)] = repository;
			repositoriesIndex[repository.Id] = repository;

			if (currentFolder != null && currentFolder.Id == repository.Id)
			{
				SelectViewModelInTree(repository);
			}
		}

		private int GetIndexToInsertNewRepository(RepositoryViewModel toInsert)
		{
			// Sorts a copy holding the new item: repositories that are not from the secret server
			// come first, because false sorts before true, then by name. For example, with [Local,
			// SS "Alpha"] and "Beta" from the secret server being inserted, the order is Local,
			// Alpha, Beta, which gives index 2.
			var repositories = Repositories.ToList();
			repositories.Add(toInsert);
			var sorted = repositories.OrderBy(r => r.IsSecretServerRepository)
				.ThenBy(f => f.Name)
				.ToList();
			var index = sorted.IndexOf(toInsert);
			return index;
		}

		#endregion
		#region Selections

		private void ReloadExplorerAction()
		{
			// A folder reloads its own repository and folder. A repository reloads with a null
			// folder id. Any other node publishes nothing.
			var repositoryViewModel = selectedNode as RepositoryViewModel;
			var folderViewModel = selectedNode as FolderViewModel;
			SecretFolder folder = null;

			if (folderViewModel != null)
			{
				folder = folderViewModel.SecretFolder;
				repositoryViewModel = repositoriesIndex[folderViewModel.RepositoryId];
			}

			if (repositoryViewModel != null)
			{
				var message = new RepositoryFolderSelectedMessage(this, repositoryViewModel.Repository.Id, folder?.Id, true, false);
				messenger.Publish(message);
			}
		}

		private void SelectFolderAction(object obj)
		{
			// Anything that is not a `RepositoryEntityViewModel` clears the selection, because the
			// `as` cast yields null.
			SelectedNode = obj as RepositoryEntityViewModel;

			UpdateCommands();
		}

		#endregion

		private void UpdateCommands()
		{
			// Makes eight commands check their can-execute again, then asks the view to refresh
			// its own command state.
			CreateFolderCommand.RaiseCanExecuteChanged();
			DeleteFolderCommand.RaiseCanExecuteChanged();
			CreateRdpSecretCommand.RaiseCanExecuteChanged();
			CreateSshSecretCommand.RaiseCanExecuteChanged();

			CopyCommand.RaiseCanExecuteChanged();
			CutCommand.RaiseCanExecuteChanged();
			PasteCommand.RaiseCanExecuteChanged();
			CreateSshGroupCommand.RaiseCanExecuteChanged();

			UpdateCommandsInteraction.Raise(new UpdateCommandsRequest());
		}

		private bool CanConnect()
		{
			// Only a folder node, and only while `ignoreSelection` is set.
			var result = selectedNode is FolderViewModel && ignoreSelection;
			return result;
		}

		#region Unlock repository actions

		private bool CanUnlockRepository()
		{
			// Enabled only for a locked repository that is not already unlocking, while
			// `ignoreSelection` is set.
			var unlockRepositoryEnabled = selectedNode is RepositoryViewModel repository &&
					repository.IsLocked &&
					!repository.IsUnlocking &&
					ignoreSelection;
			
			return unlockRepositoryEnabled;
		}

		#endregion

		#region Refresh repository actions

		private bool CanRefreshRepository()
		{
			// True for an unlocked repository or for any folder. A locked repository, another node
			// type or no selection gives false.
			if (selectedNode is RepositoryViewModel repository)
			{
				return !repository.IsLocked;
			}
			return selectedNode is FolderViewModel;
		}

		#endregion

		private void ClearLocalCredentials(ClearLocalCredentialsMessage message)
		{
			// Only the first local repository is cleared. If there is none, the null-conditional
			// call does nothing.
			var localRepositoryModel = repositoriesIndex.Values.Where(r => r.IsLocalRepository).FirstOrDefault();
			localRepositoryModel?.ClearKeyPairs();
		}
	}
}
