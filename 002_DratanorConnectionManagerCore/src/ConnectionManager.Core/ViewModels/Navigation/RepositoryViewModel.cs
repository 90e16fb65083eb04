/*
 * Wraps one secret repository for the navigation view. ConnectToRepository resolves an adapter and
 * a content manager from the DI scope. After that, folder and secret calls go through the adapter,
 * and their results are mapped to view models with AutoMapper. A tree of folder view models hangs
 * off Folders, and a dictionary from folder id to view model is used for parent lookups. The
 * UpdateModelBy methods change the tree and the dictionary together after a remote call. Every
 * adapter call uses the null-forgiving operator, so ConnectToRepository must complete first.
 */
#nullable enable
using AutoMapper;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces.Repository;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.ViewModels.Repository;
using DryIoc;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Dratanor.ConnectionManager.Core.ViewModels.Navigation
{
    public sealed partial class RepositoryViewModel : RepositoryEntityViewModel
    {
        /// <summary>
        /// Stays null until ConnectToRepository has resolved it.
        /// </summary>
        private ISecretRepositoryAdapter? _adapter;

        private readonly IResolverContext _resolverScope;
        private readonly IMapper _mapper;

        private MvxObservableCollection<FolderViewModel> _folders = [];
        /// <summary>
        /// Holds every folder view model reached by a tree load or an add/update, keyed by folder
        /// id. Parent lookups use its indexer, so they throw KeyNotFoundException when the parent
        /// was never loaded.
        /// </summary>
        private readonly Dictionary<string, FolderViewModel> _foldersDictionary = [];

        private bool _isLocked;
        private bool _isUnlocking;
        public int UnlockStarted = 0;

        private IRepositoryContentManager? _contentManager;
        private SecretRepository? _repository;
        private bool _isAutoload;

        public RepositoryViewModel(IResolverContext scope, IMapper mapper)
        {
            _resolverScope = scope;
            _mapper = mapper;
            RepositoryId = Id;
        }

        public RepositoryViewModel()
        {
            //needed for serialization
        }

        public SecretRepository Repository
        {
            // Returns null if never set, so IsLocalRepository and IsSecretServerRepository would
            // then throw NullReferenceException.
            get => _repository!;
            set => _repository = value;
        }

        public bool IsLocalRepository => Repository.Type == SecretRepositoryType.Local;
        public bool IsSecretServerRepository => Repository.Type == SecretRepositoryType.SecretServer;

        public bool IsLocked
        {
            get => _isLocked;
            set
            {
                _isLocked = value;
                RaisePropertyChanged(() => IsLocked);
            }
        }

        public bool IsUnlocking
        {
            get => _isUnlocking;
            set
            {
                _isUnlocking = value;
                RaisePropertyChanged(() => IsUnlocking);
            }
        }

        public MvxObservableCollection<FolderViewModel> Folders
        {
            get => _folders;
            set
            {
                _folders = value;
                RaisePropertyChanged(() => Folders);
            }
        }

        public ISecretRepositoryAdapter? Adapter => _adapter;
        public IRepositoryContentManager? ContentManager => _contentManager;

        /// <summary>
        /// tells if its cloned model from one of Autoload repositories
        /// </summary>
        public bool IsAutoload { get => _isAutoload; set => _isAutoload = value; }


        public async Task ConnectToRepository()
        {
            // The service key is the enum member's name, so each repository type needs an adapter
            // registered under that name; DryIoc throws when none is.
            _adapter = _resolverScope.Resolve<ISecretRepositoryAdapter>(Repository.Type.ToString());

            // If Connect throws, _adapter is already replaced but _contentManager keeps its
            // previous value.
            await _adapter.Connect(Repository!).ConfigureAwait(false);

            // Every type other than Local gets the Secret Server content manager.
            _contentManager = !IsLocalRepository ?
                _resolverScope.Resolve<ISecretServerRepositoryContentManager>() :
                _resolverScope.Resolve<ILocalRepositoryContentManager>();
        }

        /// <summary>
        /// Only maps the created folder; the caller must place it in the tree, for example with
        /// UpdateModelByAddingFolder.
        /// </summary>
        public async Task<FolderViewModel> AddFolderToRepository(SecretFolder secretFolder)
        {
            var mapper = _mapper;
            var result = await _adapter!
                .CreateFolder(secretFolder)
                .ConfigureAwait(false);

            return mapper.Map<SecretFolder, FolderViewModel>(result);
        }

        public async Task DeleteFolderFromRepository(FolderViewModel folderViewModel)
        {
            await
                _adapter!.DeleteFolder(folderViewModel.SecretFolder)
                .ConfigureAwait(false);
        }

        public async Task DeleteSecretFromRepository(SecretViewModel secretViewModel)
        {
            await _adapter!
                .DeleteSecret(secretViewModel.Secret)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Rebuilds the whole tree. OrderByDescending on a bool puts true first, so in a Secret
        /// Server repository with roots "B", "Dratanor Connection Manager" and "A" the order
        /// becomes "Dratanor Connection Manager", "A", "B".
        /// </summary>
        public async Task LoadFolderTreeFromRepository()
        {
            var rootFolders = await _adapter!.GetChildFolders().ConfigureAwait(false);
            var folders = _mapper.Map<IEnumerable<SecretFolder>, IEnumerable<FolderViewModel>>(rootFolders).ToList();
            var sorted = folders.OrderByDescending(IsProductionSecretServerFolder).ThenBy(x => x.Name).ToList();
            this.Folders.Clear();
            sorted.ForEach(folder => Folders.Add(folder));
            var stack = new Stack<FolderViewModel>();
            // Push order only decides load order; the display order is already fixed in Folders.
            sorted.ForEach(folder => stack.Push(folder));
            await LoadFolderTreeFromRepository(stack);

        }

        bool IsProductionSecretServerFolder(FolderViewModel folder)
        {
            if(IsSecretServerRepository)
            {
                // Exact, case-sensitive match using the current culture's comparison.
                return string.Compare(folder.Name, @"Dratanor Connection Manager") == 0;
            }

            return false;
        }

        /// <summary>
        /// Throws KeyNotFoundException when the parent id is not indexed.
        /// </summary>
        public FolderViewModel? GetParentViewModel(FolderViewModel folderView) => folderView.SecretFolder.ParentFolderId == null
                ? null
                : _foldersDictionary[folderView.SecretFolder.ParentFolderId];

        public FolderViewModel? GetFolderViewModel(string id)
        {
            // Despite the nullable return type, the indexer throws for an unknown id;
            // TryGetFolderViewModel is the non-throwing form.
            return _foldersDictionary[id];
        }
        public bool TryGetFolderViewModel(string id, out FolderViewModel? model)
        {
            return _foldersDictionary.TryGetValue(id, out model);
        }

        /// <summary>
        /// Loads one folder and indexes its whole subtree, but does not attach the returned folder
        /// to Folders or to any parent's Folders.
        /// </summary>
        public async Task<FolderViewModel> LoadFolderTreeFromRepository(string folderId)
        {
            var folders = await _adapter!.GetFolder(folderId).ConfigureAwait(false);
            var folder = _mapper.Map<FolderViewModel>(folders);
            var stack = new Stack<FolderViewModel>();
            stack.Push(folder);

            await LoadFolderTreeFromRepository(stack);
            return folder;
        }

        /// <summary>
        /// Equal ids mean an in-place edit: the new model takes the old one's index with no
        /// re-sort. Different ids are handled as a move: the old model is removed from its old
        /// parent by reference, and the new one is inserted by name under the parent given by
        /// updatedModel.
        /// </summary>
        public void UpdateModelByUpdatingFolder(FolderViewModel folderViewModel, FolderViewModel updatedModel)
        {
            if (folderViewModel.Id == updatedModel.Id)
            {
                if (folderViewModel.SecretFolder.ParentFolderId == null)
                {
                    var root = Folders.FirstOrDefault(x => x.Id == folderViewModel.Id);
                    if (root != null)
                    {
                        if (Folders.IndexOf(root) >= 0)
                        {
                            Folders[Folders.IndexOf(root)] = updatedModel;
                        }
                    }
                }
                else
                {
                    var parent = _foldersDictionary[folderViewModel.SecretFolder.ParentFolderId];
                    var foundModel = parent.Folders.FirstOrDefault(x => x.Id == folderViewModel.Id);
                    if (foundModel != null)
                    {
                        if (parent.Folders.IndexOf(foundModel) >= 0)
                        {
                            parent.Folders[parent.Folders.IndexOf(foundModel)] = updatedModel;
                        }
                    }
                }
            }
            else//move
            {
                // The source parent comes from folderViewModel and the destination from
                // updatedModel.
                if (updatedModel.SecretFolder.ParentFolderId == null)
                {
                    var removed = folderViewModel.SecretFolder.ParentFolderId == null
                        ? Folders.Remove(folderViewModel)
                        : _foldersDictionary[folderViewModel.SecretFolder.ParentFolderId].Folders.Remove(folderViewModel);
                    // Computed after the removal, so the moved folder is not counted twice.
                    int index = FindSortedPosition(Folders, updatedModel);
                    Folders.Insert(index, updatedModel);
                }
                else
                {
                    // Looked up before anything is removed, so an unknown destination throws while
                    // the tree is still untouched.
                    var newParent = _foldersDictionary[updatedModel.SecretFolder.ParentFolderId];
                    var removed = folderViewModel.SecretFolder.ParentFolderId == null
                        ? Folders.Remove(folderViewModel)
                        : _foldersDictionary[folderViewModel.SecretFolder.ParentFolderId].Folders.Remove(folderViewModel);
                    int index = FindSortedPosition(newParent.Folders, updatedModel);
                    newParent.Folders.Insert(index, updatedModel);
                }
            }

            _foldersDictionary[updatedModel.Id] = updatedModel;
        }



        /// <summary>
        /// Iterative depth-first walk, with one adapter call per folder. Each popped folder is
        /// indexed, and its children are fetched, sorted by name, stored and pushed. Because the
        /// children are pushed in ascending order, the alphabetically last child is visited first.
        /// </summary>
        private async Task LoadFolderTreeFromRepository(Stack<FolderViewModel> folders)
        {
            while (folders.Count > 0)
            {
                var folder = folders.Pop();
                _foldersDictionary[folder.Id] = folder;
                var subfolders = await _adapter!
                    .GetChildFolders(folder.SecretFolder)
                    .ConfigureAwait(false);
                var viewModels = _mapper.Map<IEnumerable<SecretFolder>, IEnumerable<FolderViewModel>>(subfolders);
                var sorted = viewModels.OrderBy(x => x.Name).ToList();

                // Clearing first keeps a reload from duplicating children.
                folder.Folders.Clear();
                sorted.ForEach(model => folder.Folders.Add(model));
                sorted.ForEach(folders.Push);
            };
        }

        /// <summary>
        /// Detaches the folder from its parent collection, then walks its Folders to drop the
        /// folder and all its descendants from the index. Removing an absent key is a no-op.
        /// </summary>
        public void UpdateModelByDeletingFolder(FolderViewModel folderView)
        {
            if (folderView.SecretFolder.ParentFolderId == null)
            {
                Folders.Remove(folderView);
            }
            else
            {
                bool removed = _foldersDictionary[folderView.SecretFolder.ParentFolderId].Folders.Remove(folderView);
            }

            var stack = new Stack<FolderViewModel>();
            stack.Push(folderView);

            while (stack.Count > 0)
            {
                folderView = stack.Pop();
                _ = _foldersDictionary.Remove(folderView.Id);

                foreach (var fvm in folderView.Folders)
                {
                    stack.Push(fvm);
                }
            }
        }


        /// <summary>
        /// Roots are placed by name only, so an added root sorting before "Dratanor Connection
        /// Manager" lands ahead of it. An unindexed parent throws before anything is inserted.
        /// </summary>
        public void UpdateModelByAddingFolder(FolderViewModel folderView)
        {
            if (folderView.SecretFolder.ParentFolderId == null)
            {
                var index = FindSortedPosition(Folders, folderView);
                Folders.Insert(index, folderView);
            }
            else
            {
                var parent = _foldersDictionary[folderView.SecretFolder.ParentFolderId];
                var index = FindSortedPosition(parent.Folders, folderView);
                parent.Folders.Insert(index, folderView);
            }

            _foldersDictionary[folderView.Id] = folderView;
        }


        /// <summary>
        /// Reads and maps one folder without touching the tree or the index.
        /// </summary>
        public async Task<FolderViewModel> GetFolderFormRepository(string id)
        {
            var mapper = _mapper;
            var folder = await _adapter!.GetFolder(id).ConfigureAwait(false);
            var folderView = mapper.Map<FolderViewModel>(folder);

            return folderView;
        }

        /// <summary>
        /// Unknown ids are ignored.
        /// </summary>
        public void UpdateModelByDeletingFolder(string id)
        {
            if (_foldersDictionary.TryGetValue(id, out var folder))
            {
                UpdateModelByDeletingFolder(folder);
            }
        }
        /// <summary>
        /// Appends the new item to a copy, sorts the copy stably by name and returns the item's
        /// index. For existing names A and C and a new B, the copy A,C,B sorts to A,B,C, so the
        /// result is 1. With equal names the new item goes after the existing ones. The result
        /// assumes the collection is already sorted by name.
        /// </summary>
        private int FindSortedPosition(MvxObservableCollection<FolderViewModel> collection, FolderViewModel folderView)
        {
            var temp = collection.ToList();
            temp.Add(folderView);
            var temp2 = temp.OrderBy(static x => x.Name).ToList();
            return temp2.IndexOf(folderView);

        }

        /// <summary>
        /// Pushes each ancestor from the direct parent upward, then the repository itself, and
        /// leaves out the folder passed in. For C inside B inside A, the pushes are B, A,
        /// repository, so pops give repository, A, B: root first.
        /// </summary>
        public Stack<object> GetParents(FolderViewModel folderViewModel)
        {
            var stack = new Stack<object>();

            while (folderViewModel.SecretFolder.ParentFolderId != null)
            {
                folderViewModel = this._foldersDictionary[folderViewModel.SecretFolder.ParentFolderId];
                stack.Push(folderViewModel);
            }
            stack.Push(this);//whole tree are sub model to Repository
            return stack;
        }


        /// <summary>
        /// Returns the adapter's task as-is without awaiting it.
        /// </summary>
        public Task RefreshFolderCacheInRepository()
        {
            return _adapter!.RefreshFoldersCache();
        }

        public async Task<SecretViewModel> AddSecretToRepository(Secret secret)
        {
            var mapper = _mapper;
            var result = await _adapter!.CreateSecret(secret).ConfigureAwait(false);

            return mapper.Map<SecretViewModel>(result);
        }

        public async Task<FolderViewModel> UpdateFolderInRepository(SecretFolder folder)
        {
            var mapper = _mapper;
            var result = await _adapter!
                .UpdateFolder(folder)
                .ConfigureAwait(false);

            return mapper.Map<FolderViewModel>(result);
        }

        public async Task<SecretViewModel> UpdateSecretInRepository(Secret secret)
        {
            var mapper = _mapper;
            var result = await _adapter!.UpdateSecret(secret).ConfigureAwait(false);

            return mapper.Map<SecretViewModel>(result);
        }

        /// <summary>
        /// A null destFolder is passed to the adapter as null. The local tree is not updated here.
        /// </summary>
        internal async Task MoveSecretToFolder(FolderViewModel? destFolder, SecretViewModel secret)
        {
            await _adapter!.MoveSecret(destFolder?.SecretFolder,secret.Secret).ConfigureAwait(false);
        }
        /// <summary>
        /// Returns the mapped result only; the tree still has to be updated by the caller.
        /// </summary>
        internal async Task<FolderViewModel> MoveFolderToFolder(FolderViewModel? destFolder, FolderViewModel fromFolder)
        {
            var mapper = _mapper;
            var updated = await _adapter!.MoveFolder(destFolder?.SecretFolder, fromFolder.SecretFolder).ConfigureAwait(false);
            return mapper.Map<FolderViewModel>(updated);

        }

        /// <summary>
        /// Clears the user name and password on every indexed folder with embedded credentials;
        /// other credential types are left alone.
        /// </summary>
        internal void ClearKeyPairs()
        {
            foreach(var folder in _foldersDictionary.Values)
            {
                if (folder.SecretFolder.Credentials is Common.Models.Security.EmbededCredentials credentials)
                {
                    credentials.UserName = null;
                    credentials.Password = null;
                }
            }
        }

        /// <summary>
        /// Fetches each folder with Secret Server credentials again, one at a time. Only the
        /// Credentials property on the existing view model is replaced, so the tree keeps the same
        /// objects.
        /// </summary>
        public async Task UpdateFoldersSecretServerCredentials()
        {
            foreach(var folder in _foldersDictionary.Values)
            {
                if(folder.SecretFolder.Credentials is not Common.Models.Security.SecretServerCredentials)
                {
                    continue;
                }
                var ss = await _adapter!.GetFolder(folder.Id).ConfigureAwait(false);
                folder.SecretFolder.Credentials = ss.Credentials;
            }
        }

    }
}
