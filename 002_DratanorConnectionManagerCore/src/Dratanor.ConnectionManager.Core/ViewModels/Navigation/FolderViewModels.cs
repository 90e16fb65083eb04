/*
 * A repository entry marked as a folder, holding its folder record and a notifying collection of
 * child folders for a tree view.
 */
using System.Diagnostics.CodeAnalysis;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Models;
using MvvmCross.ViewModels;

namespace Dratanor.ConnectionManager.Core.ViewModels.Navigation
{
    public sealed class FolderViewModel : RepositoryEntityViewModel
    {
        private SecretFolder _secretFolder; 
        private MvxObservableCollection<FolderViewModel> _folders = new MvxObservableCollection<FolderViewModel>();

        public FolderViewModel()
        {
            IsFolder = true;           
        }
        
        public SecretFolder SecretFolder 
        {
            // An explicitly set folder wins; otherwise the shared Entity is returned when it is a
            // SecretFolder, and null when it is not.
            get => _secretFolder ?? Entity as SecretFolder;
            set => _secretFolder = value;
        }
        public MvxObservableCollection<FolderViewModel> Folders
        {
            get => _folders;
            set
            {
                _folders = value;
                RaisePropertyChanged(nameof(Folders));
            }
        }    
    }
}
