/*
 * Lets the user edit a mixed selection of repository entities by splitting it into RDP secrets,
 * SSH secrets and folders and opening one dialog per non-empty group. A group of one opens the
 * single-edit dialog and a larger group opens the bulk-edit dialog. All dialogs share one
 * repository adapter, built from the first entity, and one parent folder value. Secrets confirmed
 * in the RDP and SSH dialogs are collected first and saved together before any folder dialog
 * opens. Folders are saved right after their own dialog. The list filled by the saves is returned.
 */
using Dratanor.ConnectionManager.Common.Interfaces.Repository;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.Utils;
using MvvmCross.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Dratanor.ConnectionManager.Core.Services
{
    /// <summary>
    /// Edits secrets and folders through single or bulk edit dialogs.
    /// </summary>
    internal partial class EditEntityService : EntityServiceBase
    {
        /// <param name="entities">Entities to edit.</param>
        /// <returns>Entities that were updated.</returns>
        public async Task<List<SecretRepositoryEntity>> EditEntitiesAsync(List<SecretRepositoryEntity> entities)
        {
            // An empty list is rejected with the same exception as a null one, so entities[0]
            // below always exists.
            if (entities == null || entities.Count == 0)
                throw new ArgumentNullException("");

            SecretRepositoryEntity firstEntity = entities[0];
            // This adapter, chosen from the first entity's repository, is used for the parent
            // folder lookup and for every save below.
            ISecretRepositoryAdapter adapter = await _repositoryAdapterFactory.CreateRepositoryAdapter(firstEntity.SecretRepositoryId).ConfigureAwait(false);

            /* Parent folder is only known when all entities share it */
            bool sameParentFolder = entities.All(entity => entity.ParentFolderId == firstEntity.ParentFolderId);
            // The folder is fetched only when every entity shares one parent and that parent id is
            // not null. Otherwise the dialogs get null, and DifferentParentFolders tells them
            // which case applies.
            SecretFolder parentFolder = sameParentFolder && firstEntity.ParentFolderId != null
                ? await adapter.GetFolder(firstEntity.ParentFolderId)
                : null;

            List<SecretRepositoryEntity> result = new List<SecretRepositoryEntity>();

            // Entities are sorted by runtime type into three groups. An entity that is none of
            // these three types gets no dialog and is not saved.
            List<RdpSecret> rdpSecrets = entities.FindAll(entity => entity is RdpSecret).Select(entity => (RdpSecret)entity).ToList();
            List<SshSecret> sshSecrets = entities.FindAll(entity => entity is SshSecret).Select(entity => (SshSecret)entity).ToList();
            List<SecretFolder> folders = entities.FindAll(entity => entity is SecretFolder).Select(entity => (SecretFolder)entity).ToList();

            // Stays null until a secret dialog is confirmed, which is how the save step below
            // knows whether anything needs saving.
            List<Secret> updatedSecrets = null;

            /* RDP secrets */
            RdpSecretRequest rdpRequest = rdpSecrets.Count != 0
                ? new RdpSecretRequest
                    {
                        DifferentParentFolders = !sameParentFolder,
                        ParentFolder = parentFolder,
                        Secret = rdpSecrets[0],
                        Secrets = rdpSecrets
                    }
                : null;

            // Group size picks the dialog. For example, two RDP secrets and one SSH secret open
            // the bulk RDP dialog and then the single SSH dialog.
            if (rdpSecrets.Count == 1)
            {
                RdpSecretResponse response = await _navigationService.Navigate<EditRdpSecretDialogViewModel, RdpSecretRequest, RdpSecretResponse>(rdpRequest);
                // A null response or a false Result counts as cancelled and leaves updatedSecrets
                // unchanged.
                if (response != null && response.Result)
                    updatedSecrets = new List<Secret> { (Secret)response.Secret };
            }

            if (rdpSecrets.Count > 1)
            {
                RdpSecretResponse response = await _navigationService.Navigate<BulkEditRdpSecretsDialogViewModel, RdpSecretRequest, RdpSecretResponse>(rdpRequest).ConfigureAwait(false);
                if (response != null && response.Result)
                    updatedSecrets = response.Secrets.Select(secret => (Secret)secret).ToList();
            }

            /* SSH secrets */
            SshSecretRequest sshRequest = sshSecrets.Count != 0
                ? new SshSecretRequest
                    {
                        UserSettings = _settingsEntity.UserSettings,
                        DifferentParentFolders = !sameParentFolder,
                        ParentFolder = parentFolder,
                        Secret = sshSecrets[0],
                        Secrets = sshSecrets
                    }
                : null;

            if (sshSecrets.Count == 1)
            {
                SshSecretResponse response = await _navigationService.Navigate<EditSshSecretDialogViewModel, SshSecretRequest, SshSecretResponse>(sshRequest);
                if (response != null && response.Result)
                {
                    // SSH results are appended to any RDP results so that both are saved in one
                    // pass.
                    if (updatedSecrets != null)
                        updatedSecrets.Add((Secret)response.Secret);
                    else
                        updatedSecrets = new List<Secret> { (Secret)response.Secret };
                }
            }

            if (sshSecrets.Count > 1)
            {
                SshSecretResponse response = await _navigationService.Navigate<BulkEditSshSecretsDialogViewModel, SshSecretRequest, SshSecretResponse>(sshRequest).ConfigureAwait(false);
                if (response != null && response.Result)
                {
                    if (updatedSecrets != null)
                        updatedSecrets.AddRange(response.Secrets);
                    else
                        updatedSecrets = response.Secrets.Select(secret => (Secret)secret).ToList();
                }
            }

            /* Save the edited secrets */
            if (updatedSecrets != null)
            {
                // The wait state is disposed only after every secret has been saved.
                using (await AppWaitState.CreateWaitState(_appWaitService))
                {
                    // Each save is awaited before the next one starts. Result is passed in, and
                    // whatever the saves put into it is what the method returns.
                    foreach (Secret secret in updatedSecrets)
                        await Task.Run(() => SaveSecretAsync(adapter, secret, result));
                }
            }

            /* Folders */
            EditFolderRequest folderRequest = folders.Count != 0
                ? new EditFolderRequest
                    {
                        DifferentParentFolders = !sameParentFolder,
                        ParentFolder = parentFolder,
                        Folder = folders[0],
                        Folders = folders
                    }
                : null;

            // The folder dialogs run only after the secret saves have finished, so the user edits
            // folders last.
            if (folders.Count == 1)
            {
                FolderDialogResponse response = await _navigationService.Navigate<EditFolderDialogViewModel, EditFolderRequest, FolderDialogResponse>(folderRequest).ConfigureAwait(false);
                if (response != null && response.Result)
                {
                    SecretFolder folder = response.Folder;
                    // Unlike secrets, folders are saved right after their dialog is confirmed,
                    // each inside its own wait state.
                    using (await AppWaitState.CreateWaitState(_appWaitService))
                    {
                        await Task.Run(() => SaveFolderAsync(adapter, folder, result));
                    }
                }
            }

            if (folders.Count > 1)
            {
                FolderDialogResponse response = await _navigationService.Navigate<BulkEditFoldersDialogViewModel, EditFolderRequest, FolderDialogResponse>(folderRequest).ConfigureAwait(false);
                if (response != null && response.Result)
                {
                    List<SecretFolder> updatedFolders = response.Folders;
                    using (await AppWaitState.CreateWaitState(_appWaitService))
                    {
                        // Bulk folder saves run one after another under a single wait state.
                        foreach (SecretFolder folder in updatedFolders)
                            await Task.Run(() => SaveFolderAsync(adapter, folder, result));
                    }
                }
            }

            // If every dialog was cancelled, or no entity matched a group, the returned list is
            // empty.
            return result;
        }
    }
}
