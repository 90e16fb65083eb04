/*
 * Bundles the app menu's shared MvvmCross commands and raises property-changed notifications
 * through IMvxNotifyPropertyChanged. The folder, secret, tree-creation, delete, cut, copy and
 * paste commands have setters, so they can be replaced at runtime. The RDP and SSH secret, unlock,
 * encrypted-mode, application-mode and user-data-location commands are read-only.
 */
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace Dratanor.ConnectionManager.Core.Managers
{
    public interface IAppMenuSharedCommandManager : IMvxNotifyPropertyChanged
    {
        IMvxCommand CreateFolderCommand { get; set; }
        IMvxCommand CreateSecretCommand { get; set; }

        IMvxCommand CreateRdpSecretCommand { get; }
        IMvxCommand CreateSshSecretCommand { get; }

        IMvxCommand CreateRdpSecretInRepositoryTreeCommand { get; set; }
        IMvxCommand CreateSshSecretInRepositoryTreeCommand { get; set; }

        IMvxCommand DeleteSelectedItemCommand { get; set; }
        IMvxCommand CutCommand { get; set; }
        IMvxCommand CopyCommand { get; set; }
        IMvxCommand PasteCommand { get; set; }

        IMvxCommand UnlockApplicationCommand { get; }

        IMvxCommand EnableEncryptedModeCommand { get; }
        IMvxCommand DisableEncryptedModeCommand { get; }
        IMvxCommand SelectApplicationModeCommand { get; }

        IMvxCommand SelectUserDataLocationCommand { get; }
    }
}
