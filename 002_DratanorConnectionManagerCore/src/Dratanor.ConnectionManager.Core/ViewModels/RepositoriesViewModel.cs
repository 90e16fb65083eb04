using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Repository;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Extensions;
using Dratanor.ConnectionManager.Core.Models;
using Dratanor.ConnectionManager.Core.Providers;
using Dratanor.ConnectionManager.Core.Repositories;
using Dratanor.ConnectionManager.Core.Services;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using Dratanor.ConnectionManager.Core.Mapper;
using Microsoft.Extensions.Logging;
using Dratanor.ConnectionManager.Core.Extensions.Utf8Strings;
using Dratanor.ConnectionManager.Core.Validators;
using Dratanor.ConnectionManager.Core.Messages;
using Dratanor.ConnectionManager.SecretServer.Messages;
using Dratanor.Licensing.Common.Constants;

namespace Dratanor.ConnectionManager.Core.ViewModels
{
    public sealed partial class RepositoriesViewModel : ViewModelBase<DummyRequest>
    {
        private async void BulkCommandCompletedAction(ExplorerBulkCommandCompletedMessage message)
        {
            await ApplyChangesInFolders(message);
        }

#if CORE_DUPLICATE // built once: ConnectionManager.Core/ViewModels/RepositoriesViewModel.cs
        private async Task ApplyChangesInFolders(ExplorerBulkCommandCompletedMessage message)
        {
            foreach (var secret in SelectedFinders)
            {
                if (secret.RepositoryViewModel != null)
                {
                    await AddOrUpdateFolder(secret.RepositoryViewModel, secret.FolderViewModel.Entity);
                }
            }
        }
#endif

#if CORE_DUPLICATE // built once: ConnectionManager.Core/ViewModels/RepositoriesViewModel.cs
        private async Task AddOrUpdateFolder(RepositoryViewModel repository, SecretFolder folder)
        {
            repository.AddOrUpdateFolder(folder);
        }
#endif

        private async void PasteAction()
        {
#if CORE_OTHER_VERSION // written against another version (licence service, secret clipboard providers, finders); this version's tree pastes with OnPasteActivated
            //changing from false to true needs to be first line of command action 
            IsPasting = true;

            if (SelectedFinders.Items.Any(f => f.RepositoryViewModel.IsLocalRepository))
            {
                //DE435267 Paste functionality not supported in Freeware (Copy-Paste Explorer not working in Freeware)
                //If copying from or to KeyStore folder, then check the license (only trial and pro versions are allowed)
                if (!licenseService.ValidateLicenseLevel(LicensingGlobalConstants.LicenseLevelProfessional))
                {
                    ComponentUtil.DoOnce(() => queueSystemErrorDialog.ShowMessageError(CMResources.KeyStorePasteNotSupported, CMResources.KeyStorePasteNotSupportedLink));

                    IsPasting = false;

                    return;
                }
            }

            switch (secretClipboardCommandsProvider.DataType)
            {
                case SecretCommandsDataType.Secret:
                    {
                        if (SelectedFinders.Items.Any(f => f.RepositoryViewModel.IsOffline))
                        {
                            queueSystemErrorDialog.ShowMessageError(CMResources.RepositoryIsOfflineErrorMessage);

                            IsPasting = false;

                            break;
                        }

                        //IsPasting is handled inside agent or controller
                        //the right click menu is closed
                        await secretClipboardCommandsProvider.Paste(selectedNode);

                        break;
                    }
                case SecretCommandsDataType.Folder:
                    {
                        if (!secretClipboardCommandsProvider.FolderClipboardCommands.Any())
                            break;

                        await RepositoriesViewModelLocker.WaitAsync();

                        try
                        {
                            switch (secretClipboardCommandsProvider.FolderClipboardCommands.First())
                            {
                                case CopyFolderClipboardCommand _:
                                    await CopySecretClipboardCommandsAction();

                                    break;

                                case CutFolderClipboardCommand _:
                                    await CutSecretClipboardCommandsAction();

                                    break;
                            }
                        }
                        finally
                        {
                            RepositoriesViewModelLocker.Release();
                        }

                        break;
                    }
                default:
                    {
                        IsPasting = false;

                        break;
                    }
            }
#else
            //Copy-Paste Explorer not working in Freeware: the local storage's items are pasted, cut and copied in trial and pro versions only
            if (!licenseService.ValidateLicenseLevel(LicensingGlobalConstants.LicenseLevelProfessional))
            {
                await errorProcessingManager.ShowErrorMessageToUser(CMResources.KeyStorePasteNotSupported);
                return;
            }

            OnPasteActivated();
#endif
        }

        private async void CutAction()
        {
#if CORE_OTHER_VERSION // written against another version (licence service, secret clipboard providers, finders); this version's tree cuts through ICopyPasteManager
            if (SelectedFinders.Items.Any(f => f.RepositoryViewModel.IsLocalRepository))
            {
                //DE435267 Cut functionality not supported in Freeware (Copy-Paste Explorer not working in Freeware)
                if (!licenseService.ValidateLicenseLevel(LicensingGlobalConstants.LicenseLevelProfessional))
                {
                    ComponentUtil.DoOnce(() => queueSystemErrorDialog.ShowMessageError(CMResources.KeyStoreCutNotSupported, CMResources.KeyStoreCutNotSupportedLink));

                    return;
                }
            }

            await RepositoriesViewModelLocker.WaitAsync();

            try
            {
                await Task.Run(async () => await secretClipboardCommandsProvider.Cut(SelectedFinders.Items));
            }
            finally
            {
                RepositoriesViewModelLocker.Release();
            }
#else
            //Copy-Paste Explorer not working in Freeware: the local storage's items are pasted, cut and copied in trial and pro versions only
            if (!licenseService.ValidateLicenseLevel(LicensingGlobalConstants.LicenseLevelProfessional))
            {
                await errorProcessingManager.ShowErrorMessageToUser(CMResources.KeyStoreCutNotSupported);
                return;
            }

            await copyPasteManager.Cut(GetItemsForBulkCommand().Item1);
#endif
        }

        private async void CopyAction()
        {
#if CORE_OTHER_VERSION // written against another version (licence service, secret clipboard providers, finders); this version's tree copies with CopySecretAction
            if (SelectedFinders.Items.Any(f => f.RepositoryViewModel.IsLocalRepository))
            {
                //DE435267 Copy functionality not supported in Freeware (Copy-Paste Explorer not working in Freeware)
                if (!licenseService.ValidateLicenseLevel(LicensingGlobalConstants.LicenseLevelProfessional))
                {
                    ComponentUtil.DoOnce(() => queueSystemErrorDialog.ShowMessageError(CMResources.KeyStoreCopyNotSupported, CMResources.KeyStoreCopyNotSupportedLink));

                    return;
                }
            }

            await RepositoriesViewModelLocker.WaitAsync();

            try
            {
                await Task.Run(async () => await secretClipboardCommandsProvider.Copy(SelectedFinders.Items));
            }
            finally
            {
                RepositoriesViewModelLocker.Release();
            }
#else
            //Copy-Paste Explorer not working in Freeware: the local storage's items are pasted, cut and copied in trial and pro versions only
            if (!licenseService.ValidateLicenseLevel(LicensingGlobalConstants.LicenseLevelProfessional))
            {
                await errorProcessingManager.ShowErrorMessageToUser(CMResources.KeyStoreCopyNotSupported);
                return;
            }

            CopySecretAction();
#endif
        }

        private async void CreateSecretAction()
        {
#if CORE_OTHER_VERSION // written against another version (licence service, secret clipboard providers, finders); this version's tree creates a vault secret with CreateSecret(string)
            var selectedFinder = SelectedFinders.Items.FirstOrDefault();

            if (selectedFinder.RepositoryViewModel.IsLocalRepository)
            {
                var noLicense = licenseService.ValidateLicenseLevel(LicensingGlobalConstants.LicenseLevelNoLicense);
                if (noLicense)
                {
                    queueSystemErrorDialog.ShowMessageError(CMResources.FreeUserLicenseExpiredMessageBody);

                    return;
                }
            }

            if (selectedFinder.RepositoryViewModel.HasChanges)
            {
                queueSystemErrorDialog.ShowMessageError(CMResources.RepositoryHasPendingChangesErrorMessage);

                return;
            }

            var result = await addSecretDialog.OpenDialog(new AddSecretDialogRequest
            {
                Repository = selectedFinder.RepositoryViewModel,
                ParentFolder = selectedFinder.FolderViewModel,
                IsDoubleClickAction = false
            });

            if (result is null)
                return;

            ViewModelActivityIndicatorHelper.SetLongRunningOperationContent(result.Entity);

            ViewModelActivityIndicatorHelper.SetLongRunningOperationParameters(
                result.Entity, false, true, "");

            GridViewModel.GridItems.Add(result);

            mvxMessenger.Publish(new LongRunningOperationMessage(ViewModelActivityIndicatorHelper.LongRunningOperationContent));
#else
            CreateSecret((string)null);
#endif
        }
    }
}
