#region

using System.Collections.ObjectModel;
using CsvHelper;
using CsvHelper.Configuration;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Constants;
using Dratanor.ConnectionManager.Core.Interactions;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.Messages;
using Dratanor.ConnectionManager.Core.PasswordSaverProviders;
using Dratanor.ConnectionManager.Core.UserControls;
using Dratanor.ConnectionManager.Core.Utils;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using Dratanor.ConnectionManager.SecretServer.Exceptions;
using Dratanor.ConnectionManager.SecretServer.Managers;
using Dratanor.ConnectionManager.SecretServer.Messages;
using Dratanor.ConnectionManager.SecretServer.Models;
// using JsonLocalization; (no part holds it)
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
// using IExcelRenderer = Dratanor.ConnectionManager.Core.Interfaces.IExcelRenderer; (no part holds it; unused here)

#endregion

namespace Dratanor.ConnectionManager.Core.ViewModels;

/// <summary>
///     View model for the explorer.
/// </summary>
public abstract partial class ExplorerViewModelBase
#if CORE_DUPLICATE // constructor built once: MvvmCrossApp/Core/ViewModels/List/ExplorerViewModelBase.cs, whose fields this part reads
(
    LogProviders log,
    IFilterManager filterManager,
    ObservableCollection<RepositoryEntityViewModel> contentToShow,
    IMetadataProvider metadataProvider,
    ILocalization localization,
    ICloseApplicationProcessor closeApplicationProcessor)
    : TabViewModelWithoutRequestBase(log, filterManager, contentToShow, metadataProvider,
        localization, closeApplicationProcessor)
#endif
{
    #region Commands Implementation

    private async void CopyPaste()
    {
        try
        {
            var destination = selectedItem as FolderViewModel ?? Folder;
                
            var (currentCommand, sourceItems) = await copyPasteManager.GetCurrentCommand();
            var command = currentCommand.Value;

            using (await AppWaitState.CreateWaitState(appWaitStateManager))
            {
                var destinationItems = (await Task.Run(async () => await SearchAllSecrets())).ToList();

                if (command == ItemCommandType.Cut) await copyPasteManager.Reset();

                //Check for newly copied Folders inside of the currently displayed folder, and navigate to the last one
                if (destination?.Id == Folder?.Id)
                {
                    var folder = destinationItems
                        .OrderByDescending(x => x is SecretFolder)
                        .ThenByDescending(e => e.Name)
                        .FirstOrDefault();

                    await ReloadContentToShowEntity(folder, true);
                }
                else
                {
                    if (sourceItems.Any(i => i.ParentFolderId == Folder?.Id))
                    {
                        isLoading = true;
                        await UpdateContent(true);
                    }
                }

                var explorerBulkCommandCompletedMessage = new ExplorerBulkCommandCompletedMessage(this, Repository.Id, command);

                if (command == ItemCommandType.Copy)
                {
                    explorerBulkCommandCompletedMessage.AddedOrUpdatedFolders = destinationItems.OfType<SecretFolder>().ToList();
                }
                else if (command == ItemCommandType.Cut)
                {
                    explorerBulkCommandCompletedMessage.DeletedFolders = sourceItems.OfType<SecretFolder>().ToList();
                    explorerBulkCommandCompletedMessage.AddedOrUpdatedFolders = destinationItems.OfType<SecretFolder>().ToList();
                }
                
                if (explorerBulkCommandCompletedMessage.HasFolders)
                    messenger.Publish(explorerBulkCommandCompletedMessage);
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
        }
        finally
        {
            isLoading = false;
        }
    }

    private async void UpdateSortingModel(UpdateModelSortingRequest request)
    {
        try
        {
            sortDirection = request.SortDirection;
            NeedToSelectLoadingItems = false;
            sortColumn = MetadataProvider.AllColumns.FirstOrDefault(x => x.InternalName == request.SortColumn)
                ?.InternalName;
            isLoading = true;
            SelectedItem = null;

            using (await AppWaitState.CreateWaitState(appWaitStateManager))
                await UpdateContent(true);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
        }
        finally
        {
            isLoading = false;
        }
    }

    private async void Favorite(RepositoryEntityViewModel item)
    {
        await Favorite(item, false);
    }

    #endregion

    #region Action Implementation

    private async void UpdateValidSecretAccesAction()
    {
        if (selectedItem is SecretServerSecretViewModel secretViewModel)
        {
            using (await AppWaitState.CreateWaitState(appWaitStateManager))
            {
                await AccessSecret(secretViewModel);
            }

            UpdateCommands();
        }
    }

    private async void UnlockSecretAction()
    {
        try
        {
            var secretViewModel = selectedItem as SecretServerSecretViewModel;

            using (await AppWaitState.CreateWaitState(appWaitStateManager))
            {
                SecretData? secretData = null;

                secretData = await Task.Run(() => secretManager.UnlockSecret(secretViewModel.Secret as SecretServerSecret, secretViewModel.AccessSecretError));

                mapper.Map(secretData, secretViewModel);
            }

            SelectItemInteraction.Raise(selectedItem);
            UpdateCommands();
            await RaisePropertyChanged("SelectedItem");
        }
        catch (OperationCanceledException)
        {
        }
        catch (ConnectionCanceledByUserException)
        {
        }
        catch (ConnectionUnpublishedException)
        {
        }
        catch (Exception e)
        {
            await errorProcessingManager.ShowErrorMessageToUser(e.Message);
            log.LogError("Unhandled exception in UnlockSecretAction: {Ex}", e);
        }
    }

    #endregion

    #region Messenger request

    /// <summary>
    /// Reacts to secret's checkout timer event
    /// </summary>
    private async void SecretServerSecretCheckoutTimerMessageReacton(SecretServerSecretCheckoutTimerMessage message)
    {
        try
        {
            await ReloadVisibleEntityViewModels();
        }
        catch (Exception e)
        {
        }
    }

    #endregion
}
