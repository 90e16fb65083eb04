/*
 * Routes an explorer tab's commands to the shared managers: secret creation to ContentManager,
 * bulk SSH and connection opening to the group and session managers, and cut/copy to the
 * copy-paste manager. Bulk commands first collect secrets or entities from the selection through
 * GetSecretsForBulkCommand or GetItemsForBulkCommand, then pass them to a single manager call. Tag
 * statistics are filtered before they reach the statistics flyout. Filter changes re-run the
 * repository search. Subscribing to statistics also attaches HandleRepositoryPropertyChanged to
 * Repository, so every subscribe needs a matching unsubscribe to detach it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Managers;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Utils;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.Resx;
using Dratanor.ConnectionManager.Core.Services;
using Dratanor.ConnectionManager.Core.Services.Infrastructure;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using Dratanor.ConnectionManager.Core.Utils;
using Dratanor.ConnectionManager.LocalStorage.Models;
using Dratanor.ConnectionManager.SecretServer.Enums;
using Microsoft.Extensions.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Dratanor.ConnectionManager.Core.ViewModels
{
    public abstract partial class ExplorerViewModelBase : TabViewModelWithoutRequestBase
    {
        private async void AddSecretToSelectedFolder()
        {
            // The target is the selected folder only when a folder is selected and InCurrentFolder
            // is false; otherwise it is the current Folder. A null Folder passes a null
            // SecretFolder to CreateSecret.
            var folder = selectedItem is FolderViewModel && !InCurrentFolder ? selectedItem as FolderViewModel : Folder;
            await ContentManager.CreateSecret(Repository.Repository, folder?.SecretFolder);
        }

        /// <summary>
        /// Unlike AddSecretToSelectedFolder, this ignores the selection and always uses the current
        /// Folder.
        /// </summary>
        private async void SaveSecret()
        {
            await ContentManager.CreateSecret(Repository.Repository, Folder?.SecretFolder);
        }

        private async void BulkOpenSshSession()
        {
            // Only privileged-account and SSH-key secrets are kept. When none match, no group is
            // opened.
            var secrets = await GetSecretsForBulkCommand(p => p.Type == SecretType.PrivilegedAccount || p.Type == SecretType.SshKey);
            if (secrets.Count > 0)
            {
                // The group name comes from the selected folder. When the selection is not a
                // folder, the name is null.
                await secretGroupManager.OpenSshGroup(secrets, (selectedItem as FolderViewModel)?.SecretFolder.Name).ConfigureAwait(false);
            }
        }

        private async void BulkOpenConnections()
        {
            // With no folder selected and no multi-selection, the single selected item is
            // connected directly and the bulk path is skipped.
            if (selectedItem is not FolderViewModel && selectedItems.IsNullOrEmpty())
            {
                await this.Connect(selectedItem as SecretViewModel).ConfigureAwait(false);
                return;
            }

            var secrets = await GetSecretsForBulkCommand(s => true);

            // One secret opens without a prompt. Two or more need a confirmation dialog that shows
            // the count, for example "5". Zero secrets open nothing.
            if (secrets.Count == 1 || (secrets.Count > 1 && await navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(new ConfirmationRequest("open_many_connections_confirmation", $"{secrets.Count}")).ConfigureAwait(false)))
            {
                await this.sessionManager.BulkOpenSessions(secrets).ConfigureAwait(false);
            }
        }

        private async void BulkCut()
        {
            var entities = await this.GetItemsForBulkCommand();
            // Only Item1 of the returned tuple is used here.
            await this.copyPasteManager.Cut(entities.Item1);
        }

        private async void BulkCopy()
        {
            var entities = await this.GetItemsForBulkCommand();
            await this.copyPasteManager.Copy(entities.Item1);
        }

        private async void CopyOrCut(List<SecretRepositoryEntity> entities, bool isCopying)
        {
            if (isCopying)
            {
                await this.copyPasteManager.Copy(entities);
            }
            else
            {
                await this.copyPasteManager.Cut(entities);
            }
        }

        /// <summary>
        /// Worked example: with CanPaste true, isCopyPaste false and InCurrentFolder false, isPaste
        /// is false, isCut and useToolbarMessage are true, and the method returns true. With
        /// isCopyPaste true and CanPaste false, all three outs are false and it returns false.
        /// </summary>
        private bool GetCopyPasteParams(bool isCopyPaste, out bool isPaste, out bool isCut, out bool useToolbarMessage)
        {
            isPaste = copyPasteManager.CanPaste && isCopyPaste;
            isCut = (!isCopyPaste && copyPasteManager.CanPaste && !InCurrentFolder);
            useToolbarMessage = !isCopyPaste && !InCurrentFolder;
            return copyPasteManager.CanPaste || !isCopyPaste;
        }

        #region Statistics
        protected override void ApplyStatistics(RepositoryStatistics repositoryStatistics)
        {
            // Only the tags statistics parameter is handled; other parameters leave the flyout
            // unchanged.
            if (Parameter.InvariantEquals(RepositoryStatistics.TagsParameter))
            {
                // Null statistics or null tags become an empty array, so the flyout is cleared
                // rather than skipped.
                var tags = (repositoryStatistics?.Tags ?? Array.Empty<TagStatistics>());
                // When the repository blocks creation by non-admins, system tags are hidden from
                // non-admin users.
                if (Repository.Repository.LockedRecords.HasFlag(RecordLocking.PreventFolderAndSecretCreationForNonAdmins) && !Repository.IsAdmin)
                {
                    tags = tags.Where(p => !p.IsSystem).ToArray();
                }
                // The returned task is discarded, so this method does not wait for the flyout to
                // update.
                _ = statisticsFlyout.SetTags(tags);
            }
        }

        protected override void SubscribeOnStatisticsUpdate()
        {
            base.SubscribeOnStatisticsUpdate();
            Repository.PropertyChanged += HandleRepositoryPropertyChanged;
        }

        protected override void UnSubscribeOnStatisticsUpdate()
        {
            base.UnSubscribeOnStatisticsUpdate();
            Repository.PropertyChanged -= HandleRepositoryPropertyChanged;
        }
        #endregion Statistics
        #region Filters
        protected override void ApplyFilters(LocalFilters filters)
        {
           base.ApplyFilters(filters);
           // The base call runs first. The search runs only if CurrentFilters is set, but it uses
           // the filters argument.
           if (CurrentFilters == null)
                return;

           Repository.SearchByCommand.Execute(filters.SearchParameters);
        }

        protected override void ControlsFiltersPropertyChanged(bool forceUpdate)
        {
             base.ControlsFiltersPropertyChanged(forceUpdate);
             if (CurrentFilters == null)
                return;
                
            // Same guard as ApplyFilters, but this search uses CurrentFilters.SearchParameters.
            Repository.SearchByCommand.Execute(CurrentFilters.SearchParameters);
        }
        #endregion Filters
    }
}
