/*
 * Creates RDP or SSH secrets through dialogs and imports secrets from external storage into a
 * folder. ShowCreateSecretDialogAsync picks the create dialog from the secret's type and turns a
 * dismissed dialog into an OperationCanceledException. ImportFromStorageAsync reads all content
 * from storage, hands it to the import service, publishes a completion message when any record
 * converted, optionally writes reports, and ends with a summary dialog.
 */
namespace Dratanor.ConnectionManager.Core.Services
{
    using Dratanor.ConnectionManager.Common.Constants;
    using Dratanor.ConnectionManager.Common.Models;
    using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
    using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
    using Dratanor.ConnectionManager.Core.Messages;
    using Dratanor.ConnectionManager.ExternalStorage;
    using Dratanor.ConnectionManager.ExternalStorage.Models;

    using System;
    using System.Linq;
    using System.Threading.Tasks;

    using MvvmCross.Navigation;

    using Microsoft.Extensions.Logging;

    internal partial class SecretTreeService : SecretTreeServiceBase
    {
        /// <summary>
        /// Returns the confirmed secret. Throws NotSupportedException for any type other than Rdp
        /// or Ssh, and OperationCanceledException when the dialog reports a false Result.
        /// </summary>
        private async Task<Secret> ShowCreateSecretDialogAsync(Dratanor.ConnectionManager.Common.Models.Secret secret, Dratanor.ConnectionManager.Common.Models.SecretFolder parentFolder)
        {
            var settings = _settingsProvider.UserSettings;

            Dratanor.ConnectionManager.Common.Models.Secret result = null;

            switch (secret.Type)
            {
                case SecretType.Rdp:
                    {
                        // The `as` cast yields null when the object is not an RdpSecret, so the
                        // request can carry no secret.
                        var request = new RdpSecretRequest { Secret = secret as RdpSecret, UserSettings = settings, ParentFolder = parentFolder };

                        var response = await _navigationService.Navigate<CreateRdpSecretDialogViewModel, RdpSecretRequest, RdpSecretResponse>(request).ConfigureAwait(false);

                        // A false Result leaves result null, and the check after the switch turns
                        // that into cancellation.
                        if (!response.Result)
                        {
                            break;
                        }

                        Dratanor.ConnectionManager.Common.Models.RdpSecret rdpSecret = response.Secret;
                        result = rdpSecret;
                        break;
                    }
                case SecretType.Ssh:
                    {
                        var request = new SshSecretRequest { Secret = secret as SshSecret, UserSettings = settings, ParentFolder = parentFolder };

                        var response = await _navigationService.Navigate<CreateSshSecretDialogViewModel, SshSecretRequest, SshSecretResponse>(request).ConfigureAwait(false);

                        if (!response.Result)
                        {
                            break;
                        }

                        result = response.Secret;

                        break;
                    }
                default: throw new System.NotSupportedException();
            }

            //this result can be cancel of previous dialog
            if (result == null)
            {
                throw new System.OperationCanceledException();
            }

            return result;
        }

        private async Task ImportFromStorageAsync<TSettings>(TSettings settings, SecretFolder parentFolder, IImportReportsProvider importReportsProvider, string failedImportFullName, CsvFile failedImportFile) where TSettings : StorageSettings
        {
            var storage = _externalStorageFactory.OpenStorage(settings);
            Dratanor.ConnectionManager.ExternalStorage.IExternalStorageContent content;

            // The storage is disposed as soon as ReadAllContent completes, so everything after
            // this works only on the returned content.
            using (storage)
            {
                content = await storage.ReadAllContent();
            }

            // Cast throws InvalidCastException if any read entity is not a Secret.
            var result = await _importService.Import(content.Entities.Cast<Dratanor.ConnectionManager.Common.Models.Secret>(), null, parentFolder, false);

            if (result.SuccessConvertedRecordsCount > 0)
            {
                // The repository id comes from the first imported entity only, and the message
                // carries that one id for all entities.
                var secretRepositoryId = result.Entities.FirstOrDefault().SecretRepositoryId;

                var message = new ImportCompletedMessage(this, secretRepositoryId, parentFolder?.Id, result.Entities);

                _messenger.Publish(message);
            }

            if (importReportsProvider != null)
            {
                // The defaults report is written before the failed-import report, so if the first
                // throws, the second is skipped. Either failure is shown to the user and logged,
                // and the summary dialog still follows.
                try
                {
                    await importReportsProvider.CreateDefaultsReport(failedImportFullName, failedImportFile, content, result).ConfigureAwait(false);
                    await importReportsProvider.CreateFailedImportReport(failedImportFullName, failedImportFile, content, result).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    await _dialogService.ShowErrorMessageToUser(_errorMessageProvider.GetErrorMessageText(ResourceStrings.Get(12648)));

                    _logger.LogError(ResourceStrings.Get(12709), ex);
                }
            }

            // Counts failures from both stages: records that failed while reading from storage
            // plus those that failed during import, e.g. 2 + 3 gives 5.
            var failedCount = content.FailedToConvertRecordsCount + result.FailedToConvertRecordsCount;

            var request = new ImportNotifyDialogRequest
            {
                PathToDefaults = result.PathToDefaults,
                PathToFailed = result.PathToFailed,
                SuccessCount = result.SuccessConvertedRecordsCount,
                FailedCount = failedCount
            };

            // The summary dialog is shown even when no record was imported.
            await _navigationService.Navigate<ImportNotifyDialogViewModel, ImportNotifyDialogRequest>(request).ConfigureAwait(false);
        }
    }
}
