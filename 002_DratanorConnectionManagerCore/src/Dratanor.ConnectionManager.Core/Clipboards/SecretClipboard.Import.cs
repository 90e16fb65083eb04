/*
 * Imports a secret repository and exports single secrets as typed data. When a command-line
 * service is present, ImportSecrets builds the request from its configuration and skips all
 * dialogs. Otherwise it asks for a repository provider, then shows an import dialog and runs the
 * import command. Only on this dialog path are the changes then saved through
 * _repositoryClipboard. The generic ExportSecret gets JSON from the repository adapter and
 * deserializes it into the ExportedResponse property that matches the secret's type. The
 * file-scoped ImportHandler only declares delegate types for failure callbacks.
 */
using System.Text.Json.Nodes;
using Dratanor.ConnectionManager.Common.Exceptions;
using Dratanor.ConnectionManager.Common.Extensions;
using Dratanor.ConnectionManager.Common.Interfaces;
// using Dratanor.ConnectionManager.Common.Interfaces.ExternalStorage; (no part holds it; a namespace of this name would hide another one the file names)
using Dratanor.ConnectionManager.Common.Interfaces.Repository;
using Dratanor.ConnectionManager.Common.Models;
// using Dratanor.ConnectionManager.Common.Models.ConnectionManager; (no part holds it; a namespace of this name would hide another one the file names)
// using Dratanor.ConnectionManager.Common.Models.ExternalStorage; (no part holds it; a namespace of this name would hide another one the file names)
using Dratanor.ConnectionManager.Common.Models.Events.DialogCompletion;
using Dratanor.ConnectionManager.Common.Models.Parameters;
using Dratanor.ConnectionManager.Common.Utils;
using Dratanor.ConnectionManager.Core.Dialogs.Extensions;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Dialogs.ModelValidationExtensions;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.Events;
using Dratanor.ConnectionManager.Core.Utils;
using FluentValidation;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.Navigation;

namespace Dratanor.ConnectionManager.Core.Clipboards;

internal partial class SecretClipboard
{
    #region GetSecretImport

    /// <summary>
    /// Returns false when the provider dialog fails or yields no provider. Otherwise it returns the
    /// import result.
    /// </summary>
    public async Task<bool> GetSecretRepositoryImport()
    {
        var providerDialogResponse = await _navigationService.Navigate<SecretRepositoryProviderDialogViewModel, SecretRepositoryProviderDialogResponse>();
        if (!providerDialogResponse.Success || providerDialogResponse.SecretRepositoryProvider == null)
        {
            return false;
        }
        
        var result = await ImportSecrets(providerDialogResponse.SecretRepositoryProvider);

        return result;
    }

    /// <summary>
    /// On the command-line path repositoryProvider is not used, and the method returns true once
    /// the command has been awaited.
    /// </summary>
    private async Task<bool> ImportSecrets(SecretRepositoryProvider repositoryProvider)
    {
        // CM-8322: Force broadcast when file import
        _settingsService.ForceSyncSettingsToGlobal();

        if (_cliService != null)
        {
            var configurationParameters = _cliService.Config.Value.Parameters;
            // Import types with no match map to SecretRepositoryFormat.Undefined.
            var requestDTO = new SecretRepositoryImportRequestDto()
            {
                SecretRepositoryFilePath = configurationParameters.ImportFilePath,
                SecretRepositoryFormat = configurationParameters.ImportFileType switch
                {
                    ImportFileType.Cem => SecretRepositoryFormat.Cem,
                    ImportFileType.Csv => SecretRepositoryFormat.Csv,
                    ImportFileType.Keepass => SecretRepositoryFormat.Kdbx,
                    ImportFileType.Wpm => SecretRepositoryFormat.Wpm,
                    _ => SecretRepositoryFormat.Undefined
                },
            };

            // With no explicit import type, Path and PositionalArguments must be set and hold at
            // least one entry. The file path is built from them, for example "exports" plus
            // "vault.csv" gives "exports/vault.csv" on Unix, and the format is inferred from that
            // path.
            if (configurationParameters.ImportFileType == ImportFileType.Undefined)
            {
                requestDTO.SecretRepositoryFilePath = Path.Combine(configurationParameters.Path!, configurationParameters.PositionalArguments![0]);
                requestDTO.SecretRepositoryFormat = RepositoryFormatHandler.GetRepositoryFormat(requestDTO.SecretRepositoryFilePath);
            }
            
            // The ConnectionManager file format forces Cem, overriding both the mapped and the
            // inferred format.
            if (configurationParameters.ImportFileFormat == ExtendedFileFormat.ConnectionManager)
                requestDTO.SecretRepositoryFormat = configurationParameters.ImportFileFormat == ExtendedFileFormat.ConnectionManager ? SecretRepositoryFormat.Cem : SecretRepositoryFormat.Undefined;

            // The Overwrite option decides whether an existing repository is updated. ImportByCli
            // marks where the request came from.
            requestDTO.UpdateIfExists = configurationParameters.Overwrite;
            requestDTO.ImportByCli = true;

            // The command's result is not checked on this path.
            await ImportSecretRepositoryCommand(requestDTO, true);
            return true;
        }

        // The import dialog receives the chosen provider and ExtendedFileFormat.None. The tuple
        // tells whether a result came back and what it was.
        var (hasFileImportResult, importFileResult) = await _navigationService.Navigate<SecretRepositoryImportDialogViewModel, (SecretRepositoryProvider, ExtendedFileFormat), ImportDialogResponse>((repositoryProvider, ExtendedFileFormat.None));
        // Fails when the dialog gave no result, no import, or a blank path.
        if (!hasFileImportResult || importFileResult.SecretRepositoryImport == null || importFileResult.SecretRepositoryImport.Path.IsNullOrWhiteSpace())
        {
            return false;
        }

        var response = await ImportSecretRepositoryCommand(importFileResult.SecretRepositoryImport, true);
        if (response == false)
        {
            return false;
        }

        // A save result without a value is treated as a failed import.
        var savedAt = await _repositoryClipboard.SaveChanges();
        if (!savedAt.HasValue)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Throws ArgumentException when no adapter is created. Which response property is filled
    /// depends on secret.Type.
    /// </summary>
    public async Task<ExportedResponse<T>> ExportSecret<T>(Secret secret) where T : Secret
    {
        var secretsRepository = await _service.CreateRepositoryAdapter(secret.SecretRepositoryId).ConfigureAwait(false);
        if (secretsRepository == null)
            throw new ArgumentException("Export failed, the selected repository is null.");

        string? exportedSecretJson;
        try
        {
            // Any adapter failure is rethrown as ImportExportException, carrying a translated
            // message, Error level and the original exception.
            exportedSecretJson = await secretsRepository.ExportSecret(secret);
        }
        catch (Exception e)
        {           
            throw new ImportExportException(_languageManager.GetTranslation(LocalizationKey.Error_SecretExportDataJson), LogLevel.Error, e);
        }

        // The response records the secret's type converted with ToSecretType.
        var exportedSecret = new ExportedResponse<T>(secret.Type.ToSecretType());
        
        // CM-3029 CM-3030 - Keeping these JsonSerializers and JsonDeserializers as these versions appear to be base Json VS. Mvvm Newtonsoft.Json versions
        switch (secret.Type)
        {
            case SecretType.WebPassword:
                exportedSecret.WebPasswordSecret = exportedSecretJson.DeserializeExportSecretResponse<ExportWebPasswordSecret>();
                break;
            case SecretType.SecureNote:
                exportedSecret.SecureNoteSecret = exportedSecretJson.DeserializeExportSecretResponse<ExportSecureNoteSecret>();
                break;
            // Every type other than WebPassword and SecureNote is read as a username/password/URL
            // secret.
            default:
                exportedSecret.UsernamePasswordUrlSecret = exportedSecretJson.DeserializeExportSecretResponse<ExportUsernamePasswordUrlSecret>();
                break;
        }
        
        return exportedSecret;
    }
    #endregion
}

/// <summary>
/// Responsible for handling of imported repositories.
/// </summary>
file sealed class ImportHandler
{
    /// <summary>
    /// Delegate signatures for reporting a failed external call, a folder existence check and a
    /// folder removal. Each passes the failing item along with its exception or result.
    /// </summary>
    public delegate void ExternalCallFailedHandler(Exception ex, SecretRepositoryImportRequestDto request);
    public delegate void FolderExistenceCheckFailedHandler(SecretFolder secretFolder, bool exists);
    public delegate void FolderRemovalFailedHandler(SecretFolder folderToRemove, Exception ex);
}
