/*
 * Adds explorer actions to ExplorerViewModelBase: collecting secrets from the bulk selection,
 * selecting an item, routing secret-access errors to a resolving command, launching with a chosen
 * launcher, importing a file and refreshing content. Most of these wrap their awaited work in an
 * AppWaitState made from appWaitStateManager, which a using block disposes. Several are async
 * void, so nothing is returned to the caller, and ImportFromFile catches its own failures and
 * reports them to the user and the log.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.DTO;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Behaviours;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.Utils;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using Dratanor.ConnectionManager.Core.ViewModels.Parameters;
using Dratanor.ConnectionManager.Core.ViewModels.Pickers;
using Dratanor.ConnectionManager.Core.ViewModels.Results;
using Dratanor.ConnectionManager.Common;
// using Dratanor.ConnectionManager.ExternalStorage.Constants; (no part holds it; a namespace of this name would hide another one or a type the file names)
// using Dratanor.ConnectionManager.ExternalStorage.Exceptions; (no part holds it; a namespace of this name would hide another one or a type the file names)
// using Dratanor.ConnectionManager.LocalStorage.Model; (no part holds it; a namespace of this name would hide another one or a type the file names)
using Dratanor.ConnectionManager.SecretServer.Constants;
using DryIoc;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.IoC;
using MvvmCross.Localization;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Dratanor.ConnectionManager.Core.ViewModels
{
    public abstract partial class ExplorerViewModelBase : TabViewModelWithoutRequestBase
    {
        /// <summary>
        /// Builds the list from the entities ItemsForBulkCommandCanExecute yields: folders are
        /// expanded through a content manager and filtered by predicate, secrets are tested
        /// directly, and any other entity is skipped.
        /// </summary>
        private async Task<List<Secret>> GetSecretsInFolderSafely(Func<Secret, bool> predicate)
        {
            List<Secret> data;

            using (await AppWaitState.CreateWaitState(appWaitStateManager))
            {
                data = new();

                // The selected entities are copied into a list inside a thread-pool task, and the
                // loop below reads that list from Item1.
                var selectedRepositories = (await Task.Run(async () =>
                {
                    List<SecretRepositoryEntity> result = new();
                    foreach (SecretRepositoryEntity secretRepositoryEntity in ItemsForBulkCommandCanExecute().Select(item => item.Entity))
                    {
                        result.Add(secretRepositoryEntity);
                    }

                    return Tuple.Create(result, ItemsForBulkCommandCanExecute());
                }).ConfigureAwait(false));

                foreach (SecretRepositoryEntity item in selectedRepositories.Item1!)
                {
                    if (item is SecretFolder secretFolder)
                    {
                        // A set ContentManager takes precedence; otherwise the folder's repository
                        // type decides, with Local resolving ILocalRepositoryContentManager from
                        // scope and every other type the Secret Server manager.
                        IRepositoryContentManager? repositoryContentManager =
                            ContentManager ??
                                (repositoriesProvider.GetRepository(secretFolder.SecretRepositoryId).Type !=
                                SecretRepositoryType.Local
                                    ? scope.Resolve<ISecretServerRepositoryContentManager>()
                                    : scope.Resolve<ILocalRepositoryContentManager>());

                        data.AddRange((await repositoryContentManager.GetSecretsInFolder(secretFolder).ConfigureAwait(false)).Where(predicate));
                    }
                    else if (item is Secret secret)
                    {
                        if (predicate(secret))
                            data.Add(secret);
                    }
                }
            }

            // This runs after the wait state is disposed, so when no secret matched, the
            // notification dialog is awaited before the empty list returns.
            if (data.Count == 0)
            {
                await navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(new NotificationRequest("no_connections_message"))
		            .ConfigureAwait(false);
            }

            return data;
        }

        /// <summary>
        /// For Secret Server secrets, AccessSecret is awaited under a wait state and SelectedItem
        /// is assigned again afterwards; other items only get the first assignment before
        /// UpdatePossibilities.
        /// </summary>
        protected virtual async void SetSelectedItem(RepositoryEntityViewModel item)
        {
            SelectedItem = item;

            if (item is SecretServerSecretViewModel secretViewModel)
            {
                using var appWaitState = await AppWaitState.CreateWaitState(appWaitStateManager);

                await AccessSecret(secretViewModel);

                SelectedItem = item;
            }

            UpdatePossibilities();
        }

        /// <summary>
        /// Checkout, comment and double-lock errors go to UnlockSecretCommand, pending approval to
        /// CancelSecretAccessRequestCommand and MFA to ChallengeMfaSecretCommand; any other value
        /// does nothing.
        /// </summary>
        public async void AccessSecretCommand(AccessSecretError error)
        {
            switch (error)
            {
                case AccessSecretError.RequiresCheckout:
                case AccessSecretError.SecretCheckedOut:
                case AccessSecretError.RequiresCheckoutAndComment:
                case AccessSecretError.ValidateSecretAccessCommentRequired:
                case AccessSecretError.SecretAccessDoubleLock:
                    UnlockSecretCommand.Execute();
                    break;
                case AccessSecretError.SecretAccessApprovalPending:
                    CancelSecretAccessRequestCommand.Execute();
                    break;
                case AccessSecretError.SecretAccessMfaRequired:
                    ChallengeMfaSecretCommand.Execute();
                    break;
            }
        }

        public virtual async void LaunchSecretWithLauncher(SecretLauncher launcher)
        {
            if (selectedItem is SecretServerSecretViewModel secretViewModel)
            {
                SecretServerSecret secret = (secretViewModel.Secret as SecretServerSecret)!;

                // The launcher stays on the secret only while Connect is awaited and is then
                // cleared.
                secret.SelectedLauncher = launcher;
                await Connect(secretViewModel);
                secret.SelectedLauncher = null;
            }
            else if (selectedItem is SecretViewModel)
            {
                ConnectAction();
            }
            else
            {
                // Being async void, this exception is raised on the synchronization context rather
                // than returned to the caller.
                throw new InvalidOperationException();
            }
        }

        public async void ImportFromFile(ImportFileType type)
        {
            try
            {
                // A selected folder is the import target unless InCurrentFolder is true; otherwise
                // the current Folder is used, and when that is null, ImportFile receives a null
                // SecretFolder.
                FolderViewModel? folder = selectedItem is FolderViewModel && !InCurrentFolder ? selectedItem as FolderViewModel : Folder;

                using (await AppWaitState.CreateWaitState(appWaitStateManager)) await ContentManager!.ImportFile(folder?.SecretFolder, type);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // Cancellation is swallowed by the clause above; any other failure shows the
                // localized import_failed text followed by the exception message, then is logged.
                await errorProcessingManager.ShowErrorMessageToUser(localization.GetErrorMessageText("import_failed") + " \n " + ex.Message);

                log.LogError("Unhandled exception in ImportFromFile: {Ex}", ex);
            }
        }

        public async void RefreshContentCommand()
        {
            // isLoading makes a call that arrives while a refresh is still running return without
            // doing anything.
            if (!isLoading)
            {
                isLoading = true;

                using (await AppWaitState.CreateWaitState(appWaitStateManager))
                    await UpdateContent(false);

                isLoading = false;
            }
        }
    }
}
