/*
 * Common view model for an item in a secret repository listing. It holds identity (id, repository
 * id, folder flag and underlying entity), display fields, favorite and multi-selection state,
 * column values, properties, launchers and an access error. Display-facing properties raise
 * property-changed notifications when set, while the identity properties are plain fields that
 * raise none. Properties and Launchers start as empty collections, so bindings see an empty list
 * rather than null until the collections are replaced. FolderViewModel builds on this type and
 * falls back to Entity for its folder record.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.SecretServer.Constants;
using Dratanor.ConnectionManager.SecretServer.Models;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace Dratanor.ConnectionManager.Core.ViewModels.Navigation
{
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
    public class RepositoryEntityViewModel : MvxViewModel
    {
        private string _name;
        private bool _isFavorite;
        private string _folderPath;
        private string _fullPath;
        private bool _isMultiSelected;
        /// <summary>
        /// Backs ColumnValues; unlike the collections below, it starts null because no dictionary
        /// is created here.
        /// </summary>
        private Dictionary<string, object> _columns;
        private string _id;
        private bool _isFolder;
        private string _repositoryId;
        private SecretRepositoryEntity _entity;
        private AccessSecretError _accessSecretError;

        /// <summary>
        /// Created at construction; the setter swaps the whole collection and raises a
        /// notification, while changes to items inside are announced by the collection itself.
        /// </summary>
        MvxObservableCollection<SecretProperty> _properties = new MvxObservableCollection<SecretProperty>();
        MvxObservableCollection<SecretLauncher> _launchers = new MvxObservableCollection<SecretLauncher>();

        public RepositoryEntityViewModel()
        {
        }

        public string Id
        {
            get => _id;
            set => _id = value;
        }
        public bool IsFolder
        {
            get => _isFolder;
            set => _isFolder = value;
        }

        
        public string RepositoryId
        {
            get => _repositoryId;
            set => _repositoryId = value;
        }

        public SecretRepositoryEntity Entity
        {
            get => _entity;
            set => _entity = value;
        }
        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                RaisePropertyChanged("Name");
            }
        }
        public bool IsFavorite
        {
            get => _isFavorite;
            set
            {
                _isFavorite = value;
                RaisePropertyChanged("IsFavorite");
            }
        }
        /// <summary>
        /// True for every instance except repository view models, so the favorite toggle is hidden
        /// only for that type; it is computed and never raises a change notification.
        /// </summary>
        public bool IsFavoriteVisible => this is not RepositoryViewModel;
        public string FolderPath
        {
            get => _folderPath;
            set
            {
                _folderPath = value;
                RaisePropertyChanged("FolderPath");
            }
        }
        public string FullPath
        {
            get => _fullPath;
            set
            {
                _fullPath = value;
                RaisePropertyChanged("FullPath");
            }
        }

        public bool IsMultiSelected
        {
            get => _isMultiSelected;
            set
            {
                _isMultiSelected = value;
                RaisePropertyChanged("IsMultiSelected");
            }
        }

        public Dictionary<string, object> ColumnValues
        {
            get => _columns;
            set
            {
                _columns = value;
                RaisePropertyChanged("ColumnValues");
            }
        }

        public MvxObservableCollection<SecretLauncher> Launchers
        {
            get => _launchers;
            set
            {
                _launchers = value;
                RaisePropertyChanged("Launchers");
            }
        }
        
        public AccessSecretError AccessSecretError
        {
            get => _accessSecretError;
            set
            {
                _accessSecretError = value; 
                RaisePropertyChanged("AccessSecretError");
            }
        }
        
        public MvxObservableCollection<SecretProperty> Properties
        {
            get => _properties;
            set
            {
                _properties = value;
                RaisePropertyChanged("Properties");
            }
        }
        
        /// <summary>
        /// Always false here, and setting it is ignored; a subclass must override both accessors to
        /// enable check-in.
        /// </summary>
        public virtual bool IsCheckInEnabled
        {
            get => false;
            set { }
        }
    }
}
