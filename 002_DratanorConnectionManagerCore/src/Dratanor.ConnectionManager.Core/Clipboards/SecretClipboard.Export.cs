/*
 * Exports secrets to a file or a copy, with the app held in a wait state while the work runs.
 * ExportSecrets first builds a notification dialog whose title and body depend on _fileType. It
 * navigates to that dialog and stops with a cancellation if the user does not continue. Otherwise
 * it creates a repository adapter and runs ExportSecretsToFile on the thread pool. ExportSecret
 * resolves the adapter and the parent folder for one secret, then runs ExportSecretPlus on the
 * thread pool and returns its result.
 */
using Dratanor.ConnectionManager.Common.Interfaces;
// using Dratanor.ConnectionManager.Common.Interfaces.ExternalStorage; (no part holds it; a namespace of this name would hide another one the file names)
using Dratanor.ConnectionManager.Common.Interfaces.Repository;
using Dratanor.ConnectionManager.Common.Models;
// using Dratanor.ConnectionManager.Common.Models.ExternalStorage; (no part holds it; a namespace of this name would hide another one the file names)
// using Dratanor.ConnectionManager.Common.Models.WebPasswords; (no part holds it; a namespace of this name would hide another one the file names)
using Dratanor.ConnectionManager.Common.Utils;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.Utils;
using MvvmCross;
using MvvmCross.Exceptions;
using MvvmCross.Navigation;

namespace Dratanor.ConnectionManager.Core.Clipboards
{
    internal partial class SecretClipboard
    {
        /// <summary>
        /// Throws ArgumentNullException for null or empty input. Every secret is exported through
        /// the adapter of the first secret's repository.
        /// </summary>
        public async Task ExportSecrets(IEnumerable<SecretRepositoryEntity> secretsToExport)
        {
            if (secretsToExport.IsNullOrEmpty())
                throw new ArgumentNullException(nameof(secretsToExport));

            // Materialised once because the list is used by the dialog builder, by First() and by
            // the export.
            var secrets = secretsToExport.ToList();
            var dialogRequest = GetSecretExportRequest(secrets);
            var dialogResponse = await _navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(dialogRequest).ConfigureAwait(false);

            // A response that converts to false means the user did not continue, and this surfaces
            // to the caller as a cancellation.
            if (!dialogResponse)
                throw new OperationCanceledException();

            // Disposing the wait state at the end of the using block ends it even if adapter
            // creation or the export throws.
            using (await AppWaitState.CreateWaitState(_appResources))
            {
                var repositoryAdapter = await _service.CreateRepositoryAdapter(secrets.First().SecretRepositoryId).ConfigureAwait(false);

                // The export runs on the thread pool and is awaited, so the wait state stays
                // active until the file work finishes.
                await Task.Run(() => ExportSecretsToFile(secrets, repositoryAdapter));
            }
        }

        /// <summary>
        /// The parent folder is looked up before the wait state begins, so only the export itself
        /// runs under it.
        /// </summary>
        public async Task<Secret> ExportSecret(Secret secret)
        {
            if (secret is null)
                throw new ArgumentNullException(nameof(secret));

            var repositoryAdapter = await _service.CreateRepositoryAdapter(secret.SecretRepositoryId).ConfigureAwait(false);

            // Without a ParentFolderId, null is passed on as the parent folder instead of querying
            // the adapter.
            var parentFolder = secret.ParentFolderId is not null ? await repositoryAdapter.GetFolder(secret.ParentFolderId) : null;

            Secret exportedSecret = null;

            using (await AppWaitState.CreateWaitState(_appResources))
            {
                // The lambda assigns the captured local, which is read only after this await
                // completes.
                await Task.Run(async () => exportedSecret = await ExportSecretPlus(repositoryAdapter, secret, parentFolder));

                // Returning inside the using block still disposes the wait state once the value
                // has been produced.
                return exportedSecret;
            }
        }

        /// <summary>
        /// Title and Message are chosen by _fileType. Wpm uses the Wme keys, and BiometricCode or
        /// any unlisted value falls back to the Cem keys.
        /// </summary>
        private NotificationRequest GetSecretExportRequest(List<SecretRepositoryEntity> secrets)
        {
            var request = new NotificationRequest
            {
                Title = _fileType switch
                {
                    ExportFileType.Cem => _languageManager.GetTranslation(LocalizationKey.Cem_ExportDialog_Title),
                    ExportFileType.Csv => _languageManager.GetTranslation(LocalizationKey.Csv_ExportDialog_Title),
                    ExportFileType.Keepass => _languageManager.GetTranslation(LocalizationKey.Kdbx_ExportDialog_Title),
                    ExportFileType.Wpm => _languageManager.GetTranslation(LocalizationKey.Wme_ExportDialog_Title),
                    ExportFileType.BiometricCode => _languageManager.GetTranslation(LocalizationKey.Cem_ExportDialog_Title),
                    _ => _languageManager.GetTranslation(LocalizationKey.Cem_ExportDialog_Title)
                },
                Message = _fileType switch
                {
                    ExportFileType.Cem => _languageManager.GetTranslation(LocalizationKey.Cem_ExportDialog_Body),
                    ExportFileType.Csv => _languageManager.GetTranslation(LocalizationKey.Csv_ExportDialog_Body),
                    ExportFileType.Keepass => _languageManager.GetTranslation(LocalizationKey.Kdbx_ExportDialog_Body),
                    ExportFileType.Wpm => _languageManager.GetTranslation(LocalizationKey.Wme_ExportDialog_Body),
                    ExportFileType.BiometricCode => _languageManager.GetTranslation(LocalizationKey.Cem_ExportDialog_Body),
                    _ => _languageManager.GetTranslation(LocalizationKey.Cem_ExportDialog_Body)
                },
                ButtonText = _languageManager.GetTranslation(LocalizationKey.General_Continue),
                AccentDialog = false
            };

            return request;
        }
    }
}
