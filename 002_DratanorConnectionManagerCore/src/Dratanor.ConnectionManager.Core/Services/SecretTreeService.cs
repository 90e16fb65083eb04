using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Interfaces.Repository;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Models.Security;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.Messages;
using Dratanor.ConnectionManager.ExternalStorage;
using Dratanor.ConnectionManager.ExternalStorage.Models;
using Dratanor.ConnectionManager.LocalStorage;
using Microsoft.Extensions.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;

namespace Dratanor.ConnectionManager.Core.Services
{
    /// <summary>Base of the local repository's content operations (the concrete LocalRepositoryContentManager).</summary>
    internal abstract class SecretTreeServiceBase : LocalRepositoryContentManager
    {
        protected SecretTreeServiceBase(ISecretRepositoriesProvider secretRepositoriesProvider) : base(secretRepositoriesProvider)
        {
        }
    }

    /// <summary>
    /// The local repository's content operations, registered as ILocalRepositoryContentManager: each change asks the
    /// user in its dialog, then goes to the repository adapter of the local storage.
    /// </summary>
    internal partial class SecretTreeService
    {
        private readonly IUserSettingsProvider _settingsProvider;
        private readonly IMvxNavigationService _navigationService;
        private readonly IExternalStorageProvider _externalStorageFactory;
        private readonly IExportImportLocalStorage _importService;
        private readonly IMvxMessenger _messenger;
        private readonly IErrorProcessingManager _dialogService;
        private readonly ILocalization _errorMessageProvider;
        private readonly ILogger<SecretTreeService> _logger;

        public SecretTreeService(ISecretRepositoriesProvider repositoriesProvider, IUserSettingsProvider settingsProvider,
            IMvxNavigationService navigationService, IExternalStorageProvider externalStorageProvider,
            IExportImportLocalStorage importService, IMvxMessenger messenger, IErrorProcessingManager errorProcessingManager,
            ILocalization localization, ILoggerFactory loggerFactory) : base(repositoriesProvider)
        {
            _settingsProvider = settingsProvider;
            _navigationService = navigationService;
            _externalStorageFactory = externalStorageProvider;
            _importService = importService;
            _messenger = messenger;
            _dialogService = errorProcessingManager;
            _errorMessageProvider = localization;
            _logger = loggerFactory.CreateLogger<SecretTreeService>();
        }

        public override Task<Secret> CreateSecret(SecretRepository repository, SecretFolder destinationFolder)
        {
            throw new NotSupportedException();
        }

        public override async Task<Secret> CreateSecret(Secret secret)
        {
            var adapter = await secretRepositoriesProvider.CreateRepositoryAdapter(secret.SecretRepositoryId);
            var parentFolder = secret.ParentFolderId == null ? null : await adapter.GetFolder(secret.ParentFolderId);
            var result = await ShowCreateSecretDialogAsync(secret, parentFolder);
            return await adapter.CreateSecret(result);
        }

        public override async Task<Secret> DuplicateSecret(Secret secret)
        {
            var adapter = await secretRepositoriesProvider.CreateRepositoryAdapter(secret.SecretRepositoryId);
            var parentFolder = secret.ParentFolderId == null ? null : await adapter.GetFolder(secret.ParentFolderId);
            return await adapter.CopySecret(parentFolder, secret);
        }

        public override async Task<SecretFolder> CreateFolder(SecretFolder folder)
        {
            var adapter = await secretRepositoriesProvider.CreateRepositoryAdapter(folder.SecretRepositoryId);
            var parentFolder = folder.ParentFolderId == null ? null : await adapter.GetFolder(folder.ParentFolderId);
            var response = await _navigationService.Navigate<CreateFolderDialogViewModel, CreateFolderRequest, FolderDialogResponse>(
                new CreateFolderRequest { Folder = folder, ParentFolder = parentFolder, TargetPath = parentFolder?.FullPath });
            if (response?.Result != true)
            {
                throw new OperationCanceledException();
            }

            return await adapter.CreateFolder(response.Folder);
        }

        public override async Task<SecretFolder> EditFolder(SecretFolder folder)
        {
            var adapter = await secretRepositoriesProvider.CreateRepositoryAdapter(folder.SecretRepositoryId);
            var parentFolder = folder.ParentFolderId == null ? null : await adapter.GetFolder(folder.ParentFolderId);
            var response = await _navigationService.Navigate<EditFolderDialogViewModel, EditFolderRequest, FolderDialogResponse>(
                new EditFolderRequest { Folder = folder, ParentFolder = parentFolder });
            if (response?.Result != true)
            {
                throw new OperationCanceledException();
            }

            return await adapter.UpdateFolder(response.Folder);
        }

        /// <summary>One item is edited in its own dialog, several of one kind in the bulk dialog of that kind.</summary>
        public override async Task<List<SecretRepositoryEntity>> EditItems(List<SecretRepositoryEntity> items)
        {
            var result = new List<SecretRepositoryEntity>();
            var adapter = await secretRepositoriesProvider.CreateRepositoryAdapter(items.First().SecretRepositoryId);
            var parentFolder = items.Select(x => x.ParentFolderId).Distinct().Count() == 1 && items[0].ParentFolderId != null
                ? await adapter.GetFolder(items[0].ParentFolderId)
                : null;
            var differentParentFolders = items.Select(x => x.ParentFolderId).Distinct().Count() > 1;

            if (items.All(x => x is SecretFolder))
            {
                var folders = items.Cast<SecretFolder>().ToList();
                var response = folders.Count == 1
                    ? await _navigationService.Navigate<EditFolderDialogViewModel, EditFolderRequest, FolderDialogResponse>(
                        new EditFolderRequest { Folder = folders[0], ParentFolder = parentFolder })
                    : await _navigationService.Navigate<BulkEditFoldersDialogViewModel, EditFolderRequest, FolderDialogResponse>(
                        new EditFolderRequest { Folders = folders, ParentFolder = parentFolder, DifferentParentFolders = differentParentFolders });
                if (response?.Result != true)
                {
                    throw new OperationCanceledException();
                }

                foreach (var folder in response.Folders ?? new List<SecretFolder> { response.Folder })
                {
                    result.Add(await adapter.UpdateFolder(folder));
                }
            }
            else if (items.All(x => x is RdpSecret))
            {
                var secrets = items.Cast<RdpSecret>().ToList();
                var request = new RdpSecretRequest { Secret = secrets[0], Secrets = secrets, UserSettings = _settingsProvider.UserSettings, ParentFolder = parentFolder, DifferentParentFolders = differentParentFolders };
                var response = secrets.Count == 1
                    ? await _navigationService.Navigate<EditRdpSecretDialogViewModel, RdpSecretRequest, RdpSecretResponse>(request)
                    : await _navigationService.Navigate<BulkEditRdpSecretsDialogViewModel, RdpSecretRequest, RdpSecretResponse>(request);
                if (response?.Result != true)
                {
                    throw new OperationCanceledException();
                }

                foreach (var secret in secrets.Count == 1 ? new List<RdpSecret> { response.Secret } : response.Secrets)
                {
                    result.Add(await adapter.UpdateSecret(secret));
                }
            }
            else if (items.All(x => x is SshSecret))
            {
                var secrets = items.Cast<SshSecret>().ToList();
                var request = new SshSecretRequest { Secret = secrets[0], Secrets = secrets, UserSettings = _settingsProvider.UserSettings, ParentFolder = parentFolder, DifferentParentFolders = differentParentFolders };
                var response = secrets.Count == 1
                    ? await _navigationService.Navigate<EditSshSecretDialogViewModel, SshSecretRequest, SshSecretResponse>(request)
                    : await _navigationService.Navigate<BulkEditSshSecretsDialogViewModel, SshSecretRequest, SshSecretResponse>(request);
                if (response?.Result != true)
                {
                    throw new OperationCanceledException();
                }

                foreach (var secret in secrets.Count == 1 ? new List<SshSecret> { response.Secret } : response.Secrets)
                {
                    result.Add(await adapter.UpdateSecret(secret));
                }
            }
            else
            {
                throw new NotSupportedException();
            }

            return result;
        }

        public override async Task DeleteItems(IEnumerable<SecretRepositoryEntity> items)
        {
            var list = items.ToList();
            var confirmation = await _navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(
                new ConfirmationRequest(list.Count > 1 ? "delete_items_message" : list[0] is SecretFolder ? "delete_folder_message" : "delete_secret_message",
                    list.Count > 1 ? list.Count.ToString() : list[0].Name));
            if (!(bool)confirmation)
            {
                throw new OperationCanceledException();
            }

            foreach (var group in list.GroupBy(x => x.SecretRepositoryId))
            {
                var adapter = await secretRepositoriesProvider.CreateRepositoryAdapter(group.Key);
                await adapter.DeleteItems(group.ToList());
            }
        }

        public override async Task<IEnumerable<SecretRepositoryEntity>> MoveItems(SecretFolder destinationFolder, IEnumerable<SecretRepositoryEntity> items)
        {
            var adapter = await secretRepositoriesProvider.CreateRepositoryAdapter(destinationFolder?.SecretRepositoryId ?? items.First().SecretRepositoryId);
            return await adapter.MoveItems(destinationFolder, items);
        }

        public override async Task<IEnumerable<SecretRepositoryEntity>> CopyItems(SecretFolder destinationFolder, IEnumerable<SecretRepositoryEntity> items)
        {
            var adapter = await secretRepositoriesProvider.CreateRepositoryAdapter(destinationFolder?.SecretRepositoryId ?? items.First().SecretRepositoryId);
            return await adapter.CopyItems(destinationFolder, items);
        }

        /// <summary>The nearest folder above the entity whose credentials are its own (not inherited), or null.</summary>
        public override async Task<SecretFolder> GetParentCredentialsInheritedFrom(SecretRepositoryEntity entity)
        {
            var adapter = await secretRepositoriesProvider.CreateRepositoryAdapter(entity.SecretRepositoryId);
            var parentId = entity.ParentFolderId;
            while (parentId != null)
            {
                var folder = await adapter.GetFolder(parentId);
                if (folder == null)
                {
                    return null;
                }

                if (folder.Credentials != null && folder.Credentials.CredentialsType != CredentialsType.Inherited)
                {
                    return folder;
                }

                parentId = folder.ParentFolderId;
            }

            return null;
        }

        public override async Task<Secret> LoadCredentialsToSecret(Secret secret)
        {
            if (secret.Credentials is InheritedCredentials inheritedCredentials)
            {
                var parentFolder = await GetParentCredentialsInheritedFrom(secret);
                inheritedCredentials.Credentials = parentFolder?.Credentials;
                inheritedCredentials.InheritedFullPath = parentFolder?.FullPath;
            }

            return secret;
        }

        public override async Task ImportFile(SecretFolder target, ImportFileType type)
        {
            switch (type)
            {
                case ImportFileType.Csv:
                    var csvResponse = await _navigationService.Navigate<ImportCsvDialogViewModel, DummyRequest, ImportCsvResponse>(new DummyRequest());
                    if (csvResponse?.Result == true)
                    {
                        await ImportFromStorageAsync(csvResponse.CsvFile, target, _externalStorageFactory.FindReportForImport(csvResponse.CsvFile),
                            csvResponse.CsvFile.Files.FirstOrDefault(), csvResponse.CsvFile);
                    }

                    break;
                case ImportFileType.Rdp:
                    var rdpResponse = await _navigationService.Navigate<ImportRdpDialogViewModel, DummyRequest, ImportRdpResponse>(new DummyRequest());
                    if (rdpResponse?.Result == true)
                    {
                        await ImportFromStorageAsync(rdpResponse.RdpFiles, target, null, null, null);
                    }

                    break;
                case ImportFileType.Rdcman:
                case ImportFileType.RdcProject:
                    // an RDCMan file picked in the file dialog (as the .rdp import, through external storage)
                    var rdgResponse = await _navigationService.Navigate<SelectFileDialogViewModel, SelectFileRequest, SelectFileResponse>(
                        new SelectFileRequest { FileExtensions = new List<string> { "rdg", "*" }, DefaultFileExtenison = "rdg" });
                    if (rdgResponse?.Result == true)
                    {
                        await ImportFromStorageAsync(new RdcManFile { Files = rdgResponse.Files }, target, null, null, null);
                    }

                    break;
                case ImportFileType.Json:
                    // a file the export wrote: read back by the local storage's import, then the same notice
                    var jsonResponse = await _navigationService.Navigate<SelectFileDialogViewModel, SelectFileRequest, SelectFileResponse>(
                        new SelectFileRequest { FileExtensions = new List<string> { "json", "*" }, DefaultFileExtenison = "json" });
                    if (jsonResponse?.Result == true)
                    {
                        var result = await _importService.Import(jsonResponse.Files.First(), target);
                        if (result.Entities.Count > 0)
                        {
                            _messenger.Publish(new ImportCompletedMessage(this, result.Entities[0].SecretRepositoryId, target?.Id, result.Entities));
                        }

                        await _navigationService.Navigate<ImportNotifyDialogViewModel, ImportNotifyDialogRequest>(new ImportNotifyDialogRequest
                        {
                            SuccessCount = result.SuccessConvertedRecordsCount,
                            FailedCount = result.FailedToConvertRecordsCount
                        });
                    }

                    break;
                case ImportFileType.Devolutions:
                case ImportFileType.DevolutionsRemoteDesktopManagerConnectionsFile:
                    // a Remote Desktop Manager CSV export picked in the file dialog, read by the external storage's CSV reader
                    var devolutionsResponse = await _navigationService.Navigate<SelectFileDialogViewModel, SelectFileRequest, SelectFileResponse>(
                        new SelectFileRequest { FileExtensions = new List<string> { "csv", "*" }, DefaultFileExtenison = "csv" });
                    if (devolutionsResponse?.Result == true)
                    {
                        var devolutionsFile = new CsvFile { Files = devolutionsResponse.Files, IsDevolutionCsv = true, HasHeader = true, Delimeter = "," };
                        await ImportFromStorageAsync(devolutionsFile, target, _externalStorageFactory.FindReportForImport(devolutionsFile),
                            devolutionsFile.Files.FirstOrDefault(), devolutionsFile);
                    }

                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>Texts of the import report failure (read by offset, as the obfuscated build did).</summary>
        private static class ResourceStrings
        {
            internal static string Get(int offset) => offset == 12648 ? "import_report_failed" : "Writing the import reports failed";
        }
    }
}
