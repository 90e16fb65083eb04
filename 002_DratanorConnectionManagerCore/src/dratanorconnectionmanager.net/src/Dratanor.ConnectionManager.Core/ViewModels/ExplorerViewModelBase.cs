using AutoMapper;
using Dratanor.ConnectionManager.Common;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Extensions;
using Dratanor.ConnectionManager.Common.Helpers;
using Dratanor.ConnectionManager.Common.Messages;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Comparers;
using Dratanor.ConnectionManager.Core.Extensions;
using Dratanor.ConnectionManager.Core.Helpers;
using Dratanor.ConnectionManager.Core.Interactions;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using Dratanor.ConnectionManager.Core.ViewModels.SettingsLogic;
using Dratanor.ConnectionManager.SecretServer.ApiWrappers;
using Dratanor.ConnectionManager.SecretServer.Constants;
using Dratanor.ConnectionManager.SecretServer.Messages;
using Dratanor.ConnectionManager.SecretServer.Models;
using Microsoft.Extensions.Logging;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels.EventArguments;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Dratanor.ConnectionManager.Core.ViewModels
{
    public abstract partial class ExplorerViewModelBase : TabViewModelWithoutRequestBase
    {
        public async Task Favorite(RepositoryEntityViewModel viewModel, bool isFavorite)
        {
            var updatedEntity = await Task.Run(async () => await favoriteSecretsProvider.Favorite(viewModel.Entity, isFavorite).ConfigureAwait(false)).ConfigureAwait(false);
            mapper.Map(updatedEntity, viewModel);
        }

        public bool CanPaste() => copyPasteManager.HasData;

        private async void PasteAction()
        {
#if CORE_OTHER_VERSION // written against another version (clipboard store, settings secret models); this version pastes through the content manager and CopyPaste
            var canBeCopied = copyPasteManager.SecretRepositoryEntities.Where(IsNotExcepted).ToList();
            if (!CanBeCopied(canBeCopied)) return;

            var models = canBeCopied.Select(MapToViewModel).ToList();
            var updatedEntities = await Task.Run(async () => await copyPasteManager.Paste(repositoryProvider, Folder.Id, secretManager).ConfigureAwait(false)).ConfigureAwait(false);
        
            if (copyPasteManager.IsCopying)
            {
                ArrangeItems(models);

                updatedEntities.ToList().ForEach(m =>
                {
                    if (m is Secret s) mapper.Map(m, Content.OfType<SecretViewModel>().First(n => n.Id == s.Id));
                    if (m is SecretFolder f) mapper.Map(m, Content.OfType<FolderViewModel>().First(n => n.Id == f.Id));
                });
            }
            else
            {
                models.ForEach(RemoveFromContent); ArrangeItems(models);

                Content.AddMultipleItems(updatedEntities);
            }
#else
            var (command, items) = await copyPasteManager.GetCurrentCommand();
            if (command == null || !CanBeCopied(items))
                return;
            try
            {
                await PasteItems(command.Value, items);
            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch (Exception ex)
            {
                await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
                log.LogError("Unhandled exception in PasteAction: {Ex}", ex);
                return;
            }
            CopyPaste();
#endif
        }

        public async void CutCopyAction(List<SecretRepositoryEntity> entities, bool isCopying)
        {
            var canBeCopied = entities.Where(IsNotExcepted).ToList();
            if (!CanBeCopied(canBeCopied, true, isCopying)) return;

            await (isCopying ? copyPasteManager.Copy(canBeCopied) : copyPasteManager.Cut(canBeCopied));
        }

        private async void CutAction() => CutCopyAction(ItemsForBulkCommandCanExecute()?.Select(i => i.Entity).ToList(), false);

        private async void CopyAction() => CutCopyAction(ItemsForBulkCommandCanExecute()?.Select(i => i.Entity).ToList(), true);

        private async void CreateSecretInCurrentFolderAction()
        {
#if CORE_OTHER_VERSION // written against another version (clipboard store, settings secret models); this version creates a vault secret through the content manager
            var ss = new SettingsSecretModel() { FolderId = Folder.Id, RepositoryId = Repository.Id };
            var isSecretCreated = await ExecuteAddUpdateSecretRequestAndReloadFolder(Repository, ss, Folder);
#else
            await ContentManager.CreateSecret(Repository.Repository, Folder?.SecretFolder);
#endif
        }

        private async void CreateSecretAction()
        {
#if CORE_OTHER_VERSION // written against another version (clipboard store, settings secret models); this version creates a vault secret through the content manager
            var modelsRequest = new SettingsModelsRequest() { models = repositoryProvider.Repositories.Select(r => new SettingsSecretRepositoryModel() { Repository = r }).ToList() };
            var isSecretCreated = await ExecuteAddUpdateSecretRequestAndReloadFolder(modelsRequest);
#else
            await ContentManager.CreateSecret(Repository.Repository, (selectedItem as FolderViewModel ?? Folder)?.SecretFolder);
#endif
        }

        private async void EditSecretAction()
        {
#if CORE_OTHER_VERSION // written against another version (clipboard store, settings secret models); this version edits with EditSecret
            var selectedItem = SelectedContent.First();
            var isSecretUpdated = await ExecuteAddUpdateSecretRequestAndReloadFolder(Repository, selectedItem.Entity, Folder);
#else
            EditSecret();
#endif
        }

        protected virtual void RefreshAction() => messenger.Publish(new ExplorerFolderRefreshedMessage(this, Repository.Id, Folder?.Id));

        private async void RefreshSecretAction() => await RefreshSelectedSecret(ItemsForBulkCommandCanExecute());

#if CORE_DUPLICATE // built once: Libraries/Dratanor.ConnectionManager.Core/ViewModels/ExplorerViewModelBase.cs
        private async Task ChallengeMfaSecretAction() => await ChallengeMfaSecret(ItemsForBulkCommandCanExecute());
#endif

#if CORE_OTHER_VERSION // written against another version (SecretCheckoutTimer); the constructor subscribes OnCheckoutTimerMessage
        private async void UpdateSecretServerSecretCheckoutTimer(SecretServerSecretCheckoutTimerMessage message) => await UpdateSecretServerSecretCheckoutTimer(message.SecretId, message.SecretCheckoutTimer);
#endif

        private async void HandleAccessSecretErrorAction(AccessSecretError error) => await ReloadData();

        bool IsNotExcepted(SecretRepositoryEntity item) => ExceptedItems?.Contains(item.Id) != true;

        RepositoryEntityViewModel MapToViewModel(SecretRepositoryEntity item) => item switch
        {
            Secret _ => mapper.Map<SecretViewModel>(item),
            _ => mapper.Map<FolderViewModel>(item),
        };

        RepositoryEntityViewModel MapToRepositoryEntityViewModel(SecretRepositoryEntity item) => item switch
        {
            Secret _ => mapper.Map<SecretViewModel>(item),
            _ => mapper.Map<FolderViewModel>(item),
        };

        void RemoveFromContent(RepositoryEntityViewModel model) => Content.Remove(model);

        async Task<Tuple<List<SecretRepositoryEntity>, List<RepositoryEntityViewModel>>> LoadItemsForBulkCommand() => await GetItemsForBulkCommand();

        bool IsInCurrentFolder(SecretRepositoryEntity i) => i.ParentFolderId == Folder?.Id;
    }
}
