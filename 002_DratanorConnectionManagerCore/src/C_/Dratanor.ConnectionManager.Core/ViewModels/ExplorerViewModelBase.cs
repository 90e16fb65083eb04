using Dratanor.ConnectionManager.Common;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Messages;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Providers;
using Dratanor.ConnectionManager.Common.Utils;
using Dratanor.ConnectionManager.Core.Interactions;
using Dratanor.ConnectionManager.Core.Messages;
using Dratanor.ConnectionManager.Core.Utils;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using Dratanor.ConnectionManager.SecretCheckoutManager;
using Dratanor.ConnectionManager.SecretServer.Constants;
using Dratanor.ConnectionManager.SecretServer.Messages;
using Dratanor.ConnectionManager.SecretServer.Service;
using MvvmCross.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static Dratanor.ConnectionManager.Core.Constants.ToolbarCommands;

namespace Dratanor.ConnectionManager.Core.ViewModels
{
    public abstract partial class ExplorerViewModelBase : TabViewModelWithoutRequestBase
    {
        protected void UpdatePossibilities()
        {
            var repositoryType = selectedItems?.FirstOrDefault()?.Entity?.GetType();
            var repositoryId = ExportImportLocalStorage.LocalRepositoryId;

            CanCreate = CanAdd && selectedItems == null && selectedItem == null;

            var singleMode = selectedItem != null && (ignoreSelection || selectedItems.IsNullOrEmpty());
            CanCreateSecret = CanRemoteModify && ((selectedItems == null && selectedItem == null) || (singleMode && selectedItem is FolderViewModel));
            CanCopy = CanAdd && (singleMode ? selectedItem.RepositoryId == repositoryId : (selectedItems != null && selectedItems.All(i => i.RepositoryId == repositoryId)));
            CanFavorite = singleMode ? !selectedItem.IsFavorite && !(selectedItem is RepositoryViewModel) :
                CanAdd == CanLocalModify && (selectedItems != null && (needToSelectLoadingItems || selectedItems.Any(item => !item.IsFavoriteVisible || !item.IsFavorite)));
            CanUnfavorite = singleMode ? selectedItem.IsFavorite : CanAdd == CanLocalModify && (selectedItems != null && (needToSelectLoadingItems || selectedItems.Any(item => item.IsFavoriteVisible && item.IsFavorite)));
            CanOpen = singleMode ? selectedItem is SecretViewModel || selectedItem is FolderViewModel : (selectedItems != null && selectedItems.Any(i => i is SecretViewModel));
            CanImport = CanLocalModify && singleMode && selectedItem is FolderViewModel || CanCreate;
            CanCreateSshGroup = singleMode
                ? !(selectedItem is SecretViewModel con && con.Type != SecretType.Ssh)
                  && !(selectedItem is RepositoryViewModel)
                : (selectedItems != null && selectedItems.All(e => e is SecretViewModel con && con.Type == SecretType.Ssh));
            HasMenu = CanLocalModify
                ? CanAdd || selectedItem != null || selectedItems != null
                : CanOpen || CanCreateSecret || UnlockRepositoryCommand.CanExecute();
            CommandsVisibility = singleMode ?
                (ToolbarCommandsVisibility)(SINGLE_MODE
                | (CanOpen ? TOOLBAR_OPEN_EDIT_CHECKOUT_EXTEND : 0)
                | (CanCreateSshGroup ? TOOLBAR_CREATE_SSH_GROUP : 0)
                | (CanEdit() ? TOOLBAR_SET_FOLDER_EDIT_CHECKOUT_EXTEND : 0)) :
                (ToolbarCommandsVisibility)(DEFAULT
                | (CanCopy ? TOOLBAR_COPY_CUT : 0));
            UpdateCommands();
        }

        public Dratanor.ConnectionManager.Common.Constants.SelectionState SelectionState
        {
            get => selectionState;
            set
            {
                selectionState = value;
                RaisePropertyChanged(nameof(SelectionState));
            }
        }

        public ToolbarCommandsVisibility CommandsVisibility
        {
            get => commandsVisibility;
            set
            {
                commandsVisibility = value;
                RaisePropertyChanged(nameof(CommandsVisibility));
            }
        }

        public bool NeedToSelectLoadingItems
        {
            get => needToSelectLoadingItems;
            set
            {
                needToSelectLoadingItems = value;
                SelectedItemsCount = needToSelectLoadingItems ? ItemsCount : 0;
                SelectedItems = needToSelectLoadingItems ? content.ToList() : null;
            }
        }

        public int ItemsCount
        {
            get => itemsCount;
            set
            {
                itemsCount = value;
                RaisePropertyChanged(nameof(ItemsCount));
                SelectedItemsCount = needToSelectLoadingItems ? ItemsCount - (ExceptedItems != null ? ExceptedItems.Count : 0) : selectedItems != null ? selectedItems.Count : 0;
            }
        }

        public int SelectedItemsCount
        {
            get => selectedItemsCount;
            set
            {
                selectedItemsCount = value;
                RaisePropertyChanged(nameof(SelectedItemsCount));
                SelectionState = selectedItemsCount > 0 ? (selectedItemsCount == ItemsCount ? Dratanor.ConnectionManager.Common.Constants.SelectionState.Full : Dratanor.ConnectionManager.Common.Constants.SelectionState.Indefinite) : Dratanor.ConnectionManager.Common.Constants.SelectionState.Void;
            }
        }

        public List<string> ExceptedItems { get; set; } = null;

        public bool CheckedoutByAnotherUser
        {
            get => checkedoutByAnotherUser;
            set
            {
                checkedoutByAnotherUser = value;
                RaisePropertyChanged(nameof(CheckedoutByAnotherUser));
            }
        }

#if CORE_DUPLICATE // built once: Core/ViewModels/ExplorerViewModelBase.cs
        public async Task<Tuple<List<SecretRepositoryEntity>, List<RepositoryEntityViewModel>>> GetItemsForBulkCommand()
        {
            var selecteds = SelectedItems;
            if (selecteds == null)
            {
                var possibles = await appController.ShowBulkItemsInteraction.RaiseAsync(new ShowBulkConflictingItemsRequest(SelectedRepository, Folder));
                selecteds = possibles?.ToList();
            }

            if (selecteds == null)
                return default;

            var selectedsTask = Task.WhenAll(selecteds.ConvertAll(f => LoadEntityAction(f)));
            var selectedEntityViewModels = await selectedsTask;

            var entities = selectedEntityViewModels.Select(f => f.Entity).Where(f => f != null).ToList();
            var selectedViewModels = selectedEntityViewModels.Where(f => f.Entity != null).ToList();

            if (entities.Count == 0)
                return default;

            return Tuple.Create(entities, selectedViewModels);
        }
#endif

        public string TextForFiltering
        {
            get => textForFiltering;
            set
            {
                if (!textForFiltering.Equals(value))
                {
                    textForFiltering = value;
                    RaisePropertyChanged(nameof(TextForFiltering));
                    FilterChangedCommand.Execute(textForFiltering);
                }
            }
        }

        public bool IsFirstLoadingSecret
        {
            get => isFirstLoadingSecret;
            set
            {
                if (isFirstLoadingSecret != value)
                {
                    isFirstLoadingSecret = value;
                    RaisePropertyChanged(nameof(IsFirstLoadingSecret));
                }
            }
        }

        public void SetEntities(IEnumerable<RepositoryEntityViewModel> entitites)
        {
            var entities = entitites.ToList();
            var ids = selectedItems?.Select(item => item.Id);
            SelectedItems = ids != null ? entities.Where(item => ids.Contains(item.Id)).ToList() : null;
            SelectedItem = entities.Where(e => e.Id == selectedItem?.Id).FirstOrDefault();
            Content.ReplaceWith(entities);
        }

        protected void AddEntities(IEnumerable<RepositoryEntityViewModel> entitites)
        {
            if (needToSelectLoadingItems)
            {
                SelectedItems.AddRange(ExceptedItems == null || ExceptedItems.Count == 0 ? entitites : entitites.ToList().FindAll(item => !ExceptedItems.Contains(item.Id)));
                if (!appSettings.IsMacApp)
                    entitites.ToList().ForEach(e => e.IsMultiSelected = true);
            }

            if (appSettings.IsMacApp)
                content.AddRange(entitites);
            else
                foreach (var entity in entitites)
                    Content.Add(entity);

            if (ItemsCount == content.Count)
            {
                needToSelectLoadingItems = false;
                ExceptedItems = null;
            }
        }

        protected virtual void UpdateCommands()
        {
            CheckinCommand.RaiseCanExecuteChanged();
            ConnectCommand.RaiseCanExecuteChanged();
            ExtendCheckoutCommand.RaiseCanExecuteChanged();
            EditSelectedItemCommand.RaiseCanExecuteChanged();
            DeleteSelectedItemCommand.RaiseCanExecuteChanged();
            UnlockSecretCommand.RaiseCanExecuteChanged();
            CancelSecretAccessRequestCommand.RaiseCanExecuteChanged();
            CopyCommand.RaiseCanExecuteChanged();
            CutCommand.RaiseCanExecuteChanged();
            PasteCommand.RaiseCanExecuteChanged();
            CreateSecretCommand.RaiseCanExecuteChanged();
            CreateSecretInCurrentFolderCommand.RaiseCanExecuteChanged();
            UpdateCommandsInteraction.Raise(new UpdateCommandsRequest());
            ExportSelectedItemCommand.RaiseCanExecuteChanged();
            MultiAddFavoriteCommand.RaiseCanExecuteChanged();
            MultiRemoveFavoriteCommand.RaiseCanExecuteChanged();
            CreateSshGroupCommand.RaiseCanExecuteChanged();
            RaisePropertyChanged(nameof(EditSelectedItemCommand));
            RaisePropertyChanged(nameof(DeleteSelectedItemCommand));
            RaisePropertyChanged(nameof(CopyCommand));
            RaisePropertyChanged(nameof(CutCommand));
            RaisePropertyChanged(nameof(ExportSelectedItemCommand));
        }

        private void SetSelectedItemsAction(List<RepositoryEntityViewModel> items)
        {
            SelectedItems = items;
            SelectedItem = items.Count > 0 ? null : selectedItem;
        }

        private async void LoadMoreAction()
        {
            await progress.WaitAsync(cts.Token);
            if (Content.Count < ItemsCount)
                await LoadMoreAsync();
            progress.Release();
        }

        private async void SetSortingAction(UpdateModelSortingRequest request)
        {
            CancelLoadingTask();
            await progress.WaitAsync(cts.Token);
            sortColumn = request.SortColumn;
            sortDirection = request.SortDirection;
            await ReloadAsync();
            progress.Release();
        }

#if CORE_DUPLICATE // built once: Core/ViewModels/ExplorerViewModelBase.cs
        private async void FilterChangedAction(string filterText)
        {
            CancelLoadingTask();
            await progress.WaitAsync(cts.Token);
            textForFiltering = filterText;
            await ReloadAsync();
            progress.Release();

            appSettings.FilteringText = filterText;
            messenger.Publish(new AppSettingsChangedMessage(this, nameof(AppSettingsDTO.FilteringText)));
        }
#endif

        protected RepositoryEntityViewModel ViewModelFromEntity(SecretRepositoryEntity entity)
        {
            if (entity is Secret secret)
                return mapper.Map<SecretViewModel>(secret);
            else if (entity is SecretFolder folder)
                return mapper.Map<FolderViewModel>(folder);
            throw new NotSupportedException();
        }

        private async void ItemSelectedAction(RepositoryEntityViewModel item)
        {
#if CORE_OTHER_VERSION // written against another version (view model loader, tab provider, CoreResources); this version selects through SetSelectedItem
            if (Id == SepId)
                return;

            currentFolderId = ToFolderId(item);
            SelectedItems = null;

            if (ignoreSelection)
            {
                ignoreSelection = false;
                UpdatePossibilities();
                return;
            }

            await ViewModelLoader.ShowViewModelAsync(new ExplorerCriteria
            {
                RepositoryId = RepositoryId,
                SecretServerMetadata = SecretServerMetadata,
                FolderId = ToFolderId(item),
                Provider = TabProvider,
                FolderNodeType = ToFolderNodeType(item)
            });

            UpdatePossibilities();
#else
            SetSelectedItem(item);
#endif
        }

        private async Task AccessSecret(SecretServerSecretViewModel secretViewModel)
        {
#if CORE_OTHER_VERSION // written against another version (view model loader, tab provider, CoreResources); this version reads the secret with ISecretServerSecretManager.AccessSecret
            if (!secretViewModel.IsCheckOutEnabled)
            {
                UpdateFormInteraction.Raise();
                return;
            }

            var result = await SecretManager.AccessSecretAsync(secretViewModel.RepositoryId,
                new AccessSecretRequest
                {
                    SecretId = secretViewModel.Secret.Id,
                    CheckoutNeeded = !secretViewModel.IsCheckedOutByCurrentUser,
                    ThrowErrors = true,
                });

            if (result.Error != AccessSecretError.None || result.AccessedSecret == null)
                secretViewModel.AccessSecretError = result.Error;
            else
            {
                secretViewModel.AccessSecretError = AccessSecretError.None;
                secretViewModel.Secret = result.AccessedSecret;
                FindOrAddToContent(secretViewModel);
            }

            UpdateFormInteraction.Raise();
#else
            var secretData = await secretManager.AccessSecret(secretViewModel.Secret as SecretServerSecret);
            mapper.Map(secretData, secretViewModel);
#endif
        }

        private void SecretServerNetworkErrorAction(SecretServerNetworkErrorMessage message)
        {
            if (SelectedItem?.RepositoryId == message.RepositoryId)
            {
                secretManager.StopWatchingCheckoutTimer();
                InvokeOnMainThread(() => SelectItemInteraction.Raise(null), true);
            }
        }

        protected virtual async Task FolderDoubleClickAction() =>
            await DoubleClick();

        private async void EditItemsAction()
        {
#if CORE_OTHER_VERSION // written against another version (view model loader, tab provider, CoreResources); this version edits the selected items with EditSecret
            var tuple = await GetItemsForBulkCommand();
            if (tuple != null)
                await ViewModelLoader.ShowViewModelAsync(new BulkEditCriteria
                {
                    RepositoryId = RepositoryId,
                    ToEdit = tuple.Item1,
                    SelectedItems = tuple.Item2,
                    Folder = Folder,
                    Provider = TabProvider,
                });

            UpdatePossibilities();
#else
            EditSecret();
#endif
        }

        protected virtual GetEntitiesRequest CreateRequest() =>
            new GetEntitiesRequest
            {
                Offset = content.Count,
                PageSize = PageSize,
                Folder = Folder?.SecretFolder,
                FilterText = textForFiltering,
                IncludeSubfolders = Folder != null && !string.IsNullOrEmpty(textForFiltering),
                ReturnSecretsOnly = Folder == null,
                SortColumn = sortColumn,
                SortDirection = sortDirection
            };

#if CORE_DUPLICATE // built once: Dratanor.ConnectionManager.Core/ViewModels/ExplorerViewModelBase.cs
        private async void ExportSelectedItemAction()
        {
            string rootPath = appSettings.FilePath;

            if (string.IsNullOrEmpty(rootPath))
            {
                var pathTask = appController.FilePathInteraction.RaiseAsync(new FilePathRequest
                {
                    State = FolderPickerState.RetrieveExportRootPath,
                    IsExportRootFolder = true,
                    ShowUpdatePath = true
                });

                rootPath = (await pathTask)?.RootPath;

                if (string.IsNullOrEmpty(rootPath))
                    return;
            }
            rootPath = SanitizeFileName(SelectedViewModels.FirstOrDefault()?.Name);

            ExportImportProvider = new ExportImportProvider(localStorage, externalStorage);
            await ExportImportProvider.Initialize(RepositoryId);
            var result = await ExportImportProvider.ExportAsync(Folder?.SecretFolder, rootPath, Get);

            IEnumerable<Secret> Get(int offset, int limit) =>
                selectedItems?.Where(e => e.Entity is Secret).Select(e => new Secret(e.Entity as SecretBase)) ??
                dataProvider.GetSecrets(SelectedRepository.Id, Folder?.SecretFolder);

            DisplayExportResult(result, rootPath);
        }
#endif

        private bool CanImportToSelected()
        {
            return !InCurrentFolder ? CanImport : CanAdd;
        }

#if CORE_DUPLICATE // built once: Dratanor.ConnectionManager.Core/ViewModels/ExplorerViewModelBase.Commands.cs
        private async void ImportFromFile(ImportFileType type)
        {
            FileDialogResult result = null;
            var folder = selectedItems?.FirstOrDefault() as FolderViewModel;
            if (folder != null)
            {
                SelectItemInteraction.Raise(folder);
                result = await appController.FileDialogInteraction.RaiseAsync(GetImportOptions(type));
            }
            else
            {
                SelectItemsInteraction.Raise(null);
                result = await appController.FileDialogInteraction.RaiseAsync(GetImportOptions(type, true));
            }

            if (result != null)
            {
                SecretsImportProvider = new SecretsImportProvider(localStorage);
                var importResult = new KeeperImportResult();
                try
                {
                    importResult = (type == ImportFileType.Csv ? SecretsImportProvider.ImportFromCsv(result?.Files.First()) : SecretsImportProvider.ImportFromXml(result?.Files.First())) as KeeperImportResult;
                }
                catch (TransformException ex)
                {
                    NotificationMessage message = new NotificationMessage
                    {
                        Content = CoreResources.IncompatibleImportFileMessage,
                        Type = NotificationType.Error,
                    };
                    if (ex.ErrorCode == ErrorCode.NoValidRecords)
                    {
                        message.Content = CoreResources.ImportFileNoRecordsMessage;
                        message.OkButton = CoreResources.OKButton;
                    }
                    if (ex.Code == TransformException.TransformErrorCode.InvalidFileContent)
                        message.Content = CoreResources.InvalidCSVFileMessage;
                    userMessageInteraction.Raise(message);
                    return;
                }

                var request = new BulkImportCriteria
                {
                    Folder = !InCurrentFolder ? folder?.SecretFolder : Folder?.SecretFolder,
                    Destination = folder?.SecretFolder == null ? Folder?.SecretFolder?.Id : "",
                    RepositoryId = RepositoryId,
                    ImportResult = importResult,
                    Provider = TabProvider,
                    FilePath = result.Files.First()
                };

                if (folder != null)
                    request.Folder = folder.SecretFolder;

                await ViewModelLoader.ShowViewModelAsync(request);

                ReloadRepositoryFolderAction();
                UpdatePossibilities();
            }
        }
#endif

        private async void ConnectAction()
        {
            if (SelectedItem is SecretViewModel secretViewModel)
            {
                await Connect(secretViewModel);
                return;
            }

#if CORE_OTHER_VERSION // written against another version (notification interaction, CoreResources); this version opens the selected connections with BulkOpenSessions
            var secrets = await GetSecretsForBulkCommand(f => f.AccessSecretError == AccessSecretError.None || IsCheckedoutByCurrentUserSecret(f));
            var hasNoAccessSecrets = selectedItems?.Any(f => !secrets.Select(svm => svm.Id).Contains(f.Id)) == true;

            if (secrets is null | secrets.Count == 0)
            {
                SelectItemInteraction.Raise(null);
                UserMessageInteraction.Raise(new NotificationMessage
                {
                    Type = NotificationType.Information,
                    Content = InCurrentFolder ? CoreResources.NoAccessForConnect : CoreResources.NoAccessForConnectSelected,
                });
                return;
            }

            if (hasNoAccessSecrets)
                UserMessageInteraction.Raise(new NotificationMessage
                {
                    Type = NotificationType.Information,
                    Content = InCurrentFolder ? CoreResources.NoCertainAccessForConnect : CoreResources.NoCertainAccessForConnectSelected,
                });

            secrets.ForEach(secret => LaunchSecretAction(mapper.Map<SecretLauncher>(secret)));
#else
            var secrets = await GetSecretsInFolderSafely(secret => true);
            if (secrets.Count > 0)
                await sessionManager.BulkOpenSessions(secrets);
#endif
        }

        private void LaunchSecretAction(SecretLauncher launcher)
        {
#if CORE_OTHER_VERSION // written against another version (view model loader, tab provider, CoreResources); this version launches with LaunchSecretWithLauncher
            LaunchSecretRequest request = new LaunchSecretRequest(launcher, selectedItem, RepositoryId, appSettings.FilePath);
            LaunchSecretInteraction.Raise(request);
#else
            LaunchSecretWithLauncher(launcher);
#endif
        }

#if CORE_DUPLICATE // built once: Ace.Core/ViewModels/ExplorerViewModelBase.cs
        private void DeleteSelectedItemAction()
        {
            var message = selectedItem?.DeleteWarning ?? string.Format(CoreResources.DeleteSelectedConfirmMessage, SelectedViewModels.Count());
            var result = appController.ConfirmationInteraction.Raise(new ConfirmationRequest(message, DialogType.YesNo)
            {
                CancelButton = CoreResources.NoButton,
                OkButton = CoreResources.YesButton,
            });
            if (result == ConfirmationResult.Cancel)
                return;

            if (selectedItem is TextSecretViewModel && secretManager.isOTPSecretActive)
                secretManager.isOTPSecretActive = false;

            ForegroundOperation(() =>
            {
                SecretManager.UncacheSecret((selectedItem as SecretViewModel)?.Secret);
                ReloadSelected();
            }, false);
        }
#endif

        private void ReloadRepositoryFolderAction()
        {
            messenger.Publish(new ExplorerFolderRenamedMessage(this, Repository.Id, Folder?.Id), false);
        }

        private bool CanConnect()
        {
            return selectedItem is SecretViewModel ? (selectedItem is SecretServerSecretViewModel svm ? svm.AccessSecretError == AccessSecretError.None : true) :
                selectedItem != null || !selectedItems.IsNullOrEmpty();
        }

        private async Task<List<Secret>> GetSecretsForBulkCommand(Func<Secret, bool> predicate)
        {
            var secretsTask = selectedItems?.Select(async item =>
            {
                if (item is SecretViewModel secret)
                    return secret.Secret;

                return item.Entity as Secret;
            });

            if (secretsTask != null)
                return (await Task.WhenAll(secretsTask)).Where(predicate).ToList();

            return new List<Secret>();
        }

        private async void CreateSshGroupAction()
        {
#if CORE_OTHER_VERSION // written against another version (view model loader, tab provider, CoreResources); this version opens the selected SSH connections as a group
            var tuple = await GetItemsForBulkCommand();
            if (tuple != null)
                await ViewModelLoader.ShowViewModelAsync(new BulkCreateSshGroupCriteria
                {
                    RepositoryId = RepositoryId,
                    Entities = tuple.Item1,
                    SelectedItems = tuple.Item2,
                    Folder = Folder,
                    Provider = TabProvider,
                });

            UpdatePossibilities();
#else
            try
            {
                var secrets = await GetSecretsInFolderSafely(secret => secret.Type == SecretType.Ssh);
                if (secrets.Count > 0)
                    await secretGroupManager.OpenSshGroup(secrets, null);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
            }
#endif
        }

#if CORE_DUPLICATE // built once: _source/Dratanor.ConnectionManager.Core/ViewModels/ExplorerViewModelBase.cs
        private async void UnlockSecretAction()
        {
            if (secretManager.CurrentlyCheckedoutSecretServerSecretCount > 1)
            {
                var result = appController.ConfirmationInteraction.Raise(new ConfirmationRequest(CoreResources.CheckedoutSecretsMessage, DialogType.YesNo)
                {
                    CancelButton = CoreResources.NoButton,
                    OkButton = CoreResources.YesButton,
                });
                if (result == ConfirmationResult.Ok)
                    await CheckinAllAction();
                else CheckinSecretAction();
            }
            else await CheckinSecretAction(true);
        }
#endif

        private bool CanCancelSecretAccessRequest()
        {
            var viewModel = selectedItem;
            return viewModel != null && (viewModel is SecretServerSecretViewModel vm ? vm.AccessSecretError == AccessSecretError.SecretAccessApprovalPending : false);
        }

        private async void CancelSecretAccessRequestAction()
        {
            var secretVm = selectedItem as SecretServerSecretViewModel;

            secretManager.StopWatchingCheckoutTimer();

#if CORE_OTHER_VERSION // written against another version (ForegroundOperationAsync, CoreResources)
            await ForegroundOperationAsync(() => SecretManager.CancelAccessSecretAsync(secretVm.Secret.Id), CoreResources.CancelSecretAccessMessage);
#else
            using (await AppWaitState.CreateWaitState(appWaitStateManager))
            {
                await CancelPendingAccessRequests(secretVm);
                mapper.Map(await secretManager.AccessSecret(secretVm.Secret as SecretServerSecret), secretVm);
            }
#endif
            UpdatePossibilities();
        }

        private bool CanCheckinSecret()
        {
            var viewModel = selectedItem;
            return viewModel != null && (viewModel is SecretServerSecretViewModel vm ? vm.IsCheckInEnabled : false);
        }

#if CORE_DUPLICATE // built once: Libraries/Dratanor.ConnectionManager.Core/ViewModels/ExplorerViewModelBase.cs
        private async Task CheckinSecretAction(bool wait = false)
        {
            var tuple = await GetItemsForBulkCommand();
            if (tuple != null)
                await ViewModelLoader.ShowViewModelAsync(new BulkCheckInCriteria(tuple.Item1, wait)
                {
                    RepositoryId = RepositoryId,
                    SelectedItems = tuple.Item2,
                    Provider = TabProvider,
                });

            UpdatePossibilities();
        }
#endif

#if CORE_DUPLICATE // built once: Dratanor.ConnectionManager.Core/ViewModels/ExplorerViewModelBase.cs
        private async void ExtendCheckoutAction()
        {
            var secrets = await GetSecretsForBulkCommand(f => f.IsExtendCheckoutEnabled);

            if (secrets != null && secrets.Count > 0)
                await ViewModelLoader.ShowViewModelAsync(new ExtendCheckoutCriteria
                {
                    RepositoryId = RepositoryId,
                    Secrets = secrets,
                    Provider = TabProvider,
                });

            UpdatePossibilities();
        }
#endif

#if CORE_DUPLICATE // built once: Libraries/Dratanor.ConnectionManager.Core/ViewModels/ExplorerViewModelBase.cs
        protected async Task Connect(SecretViewModel secretViewModel)
        {
            if (secretViewModel is SecretServerSecretViewModel && secretViewModel.AccessSecretError == AccessSecretError.SecretAccessApprovalPending)
            {
                UpdateFormInteraction.Raise();
                return;
            }

            if (!(secretViewModel is TextSecretViewModel && Id == SecretViewModel.SearchFolderId))
            {
                var parentViewModel = SelectedRepository.RootFolder.FindFirstById(secretViewModel.FolderId);

                LaunchSecretRequest request = new LaunchSecretRequest
                {
                    Secret = secretViewModel.Secret,
                    LaunchExecutable = secretViewModel.Type != SecretType.HTML && !(secretViewModel.IsRemote && secretViewModel.Type == SecretType.Launcher),
                    CreateParentFolderIfNotExists = false,
                    RepositoryId = secretViewModel.Entity.RepositoryId,
                    FilePath = appSettings.FilePath,
                    ParentFolderId = parentViewModel?.Id != SearchFolderId ? parentViewModel?.Id : null
                };
                LaunchSecretInteraction.Raise(request);
            }
            await Task.CompletedTask;
        }
#endif

        private void AddFavoriteAction(RepositoryEntityViewModel item)
        {
#if CORE_OTHER_VERSION // written against another version (view model loader, tab provider, CoreResources); this version favorites with FavoriteAsync
            recentFavoriteService.AddToFavorite(mapper.Map<SecretFolder>(item.Entity));
            UpdatePossibilities();
            ReloadFavorites();
#else
            _ = FavoriteAsync(item, true);
#endif
        }

        private void RemoveFavoriteAction(RepositoryEntityViewModel item)
        {
#if CORE_OTHER_VERSION // written against another version (view model loader, tab provider, CoreResources); this version favorites with FavoriteAsync
            recentFavoriteService.RemoveFromFavorite(mapper.Map<SecretFolder>(item.Entity));
            UpdatePossibilities();
            ReloadFavorites();
#else
            _ = FavoriteAsync(item, false);
#endif
        }
    }
}
