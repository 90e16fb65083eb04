/*
 * Creates folders and secrets in a secret repository. Both methods get a repository adapter for
 * the entity's SecretRepositoryId and load the parent folder when ParentFolderId is set. They then
 * obtain the entity to save: for folders from the CreateFolderDialogViewModel dialog, for secrets
 * from DoCreateSecretEntity. Finally they save it through the adapter on the thread pool while an
 * app wait state keyed by _saveStateKey is held.
 */
using System;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Interfaces.Repository;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.Utils;
using MvvmCross.Navigation;

namespace Dratanor.ConnectionManager.Core.ViewModels
{
    // ReSharper disable once ClassNeverInstantiated.Global
    internal partial class SecretRepositoryViewModelAdapter : ViewModelAdapterBase
    {
        public async Task<SecretFolder> DoCreateFolder(SecretFolder secretRepositoryEntity)
        {
            if (secretRepositoryEntity == null)
            {
                throw new ArgumentNullException(nameof(secretRepositoryEntity));
            }

            // The repository is needed only for its Name, which is the dialog's target path when
            // there is no parent.
            var adapter = await _connectionMakerFactory.CreateRepositoryAdapter(secretRepositoryEntity.SecretRepositoryId).ConfigureAwait(false);
            var repository = _connectionMakerFactory.GetRepository(secretRepositoryEntity.SecretRepositoryId);

            // With no parent, TargetPath is repository.Name; with a parent, it is that folder's
            // FullPath.
            SecretFolder parentFolder = null;
            if (secretRepositoryEntity.ParentFolderId != null)
            {
                parentFolder = await adapter.GetFolder(secretRepositoryEntity.ParentFolderId);
            }

            var parameters = new CreateFolderRequest
            {
                Folder = secretRepositoryEntity,
                ParentFolder = parentFolder,
                TargetPath = parentFolder == null ? repository.Name : parentFolder.FullPath
            };

            var result = await _navigationService.Navigate<CreateFolderDialogViewModel, CreateFolderRequest, FolderDialogResponse>(parameters)
                 .ConfigureAwait(false);
            // A false Result becomes OperationCanceledException instead of a null return, so
            // callers must handle cancellation.
            if (!result.Result)
            {
                throw new OperationCanceledException();
            }

            // The folder the dialog returns, not the argument, is the one that is saved and
            // returned.
            var folder = result.Folder;

            // The wait state is disposed when the using block exits, whether the save succeeds or
            // throws.
            using (await AppWaitState.CreateWaitState(_saveStateKey))
            {
                await Task.Run(() => adapter.CreateFolder(folder));
            }
            return folder;
        }

        public async Task<Secret> DoCreateSecret(Secret secretRepositoryEntity)
        {
            if (secretRepositoryEntity == null)
            {
                throw new ArgumentNullException(nameof(secretRepositoryEntity));
            }

            var adapter = await _connectionMakerFactory.CreateRepositoryAdapter(secretRepositoryEntity.SecretRepositoryId).ConfigureAwait(false);

            SecretFolder parentFolder = null;
            if (secretRepositoryEntity.ParentFolderId != null)
            {
                parentFolder = await adapter.GetFolder(secretRepositoryEntity.ParentFolderId);
            }

            // The entity built here from the argument and the resolved parent is what gets saved.
            var secretEntity = await DoCreateSecretEntity(secretRepositoryEntity, parentFolder).ConfigureAwait(false);
            
            using (await AppWaitState.CreateWaitState(_saveStateKey))
            {
                await Task.Run(() => adapter.CreateSecret(secretEntity));
                // Returning inside the using block still disposes the wait state before the caller
                // resumes.
                return secretEntity;
            }
        }
    }
}
