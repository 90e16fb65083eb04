/*
 * Lets a user edit a secret folder in a dialog and saves the result. It gets the adapter for the
 * folder's repository, loads the parent folder if there is one, opens the edit dialog through
 * navigation, and writes the returned folder back under a wait state.
 */
using System;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.Utils;
using MvvmCross.Navigation;

namespace Dratanor.ConnectionManager.Core
{
    internal partial class SecretFolderEditor : SecretEntityEditorBase
    {
        public async Task<SecretFolder> EditFolder(SecretFolder folder)
        {
            if (folder == null)
            {
                throw new ArgumentNullException();
            }

            var repositoryAdapter = await _secretRepositoryAdapterFactory
                .CreateRepositoryAdapter(folder.SecretRepositoryId)
                .ConfigureAwait(false);

            // A null parent id skips the lookup, so the dialog gets a null parent.
            var parentFolder = folder.ParentFolderId == null
                ? null
                : await repositoryAdapter.GetFolder(folder.ParentFolderId);

            var request = new EditFolderRequest
            {
                ParentFolder = parentFolder,
                Folder = folder
            };

            var response = await _navigationService
                .Navigate<EditFolderDialogViewModel, EditFolderRequest, FolderDialogResponse>(request)
                .ConfigureAwait(false);
            // A false result means the dialog was dismissed, and callers get a cancellation
            // exception instead of a return value.
            if (!response.Result)
            {
                throw new OperationCanceledException();
            }

            var editedFolder = response.Folder;
            // The wait state is disposed when the update finishes or throws.
            using (await AppWaitState.CreateWaitState(_messenger))
            {
                await Task.Run(() => repositoryAdapter.UpdateFolder(editedFolder));
            }

            // Returns the folder from the dialog, not the instance passed in.
            return editedFolder;
        }
    }
}
