/*
 * Imports secrets into a given folder from a CSV, a legacy CSV or RDP files. Each public import
 * method opens a file dialog through the navigation service. When the user confirms, it builds a
 * file description, asks the report-provider factory for a matching provider and passes everything
 * to ImportFile along with the first selected file. A dismissed dialog raises
 * OperationCanceledException. SendPreparedCsvToServer picks one of these methods by import file
 * type.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.ExternalStorage;
using Dratanor.ConnectionManager.ExternalStorage.Models;
using MvvmCross.Navigation;

namespace Dratanor.ConnectionManager.Core.DialogProcessors
{
    internal partial class ImportSecretsDialogProcessor : IImportSecretsDialogProcessor
    {
        public async Task ImportCsv(SecretFolder folder)
        {
            var result = await _navigationService.Navigate<ImportCsvDialogViewModel,
                DummyRequest, ImportCsvResponse>(new DummyRequest());

            // A false Result means the dialog was dismissed, and throwing lets callers tell that
            // cancellation apart from a finished import.
            if (result.Result)
            {
                var reportsProvider = _importReportProviderFactory.FindReportForImport(result.CsvFile);
                await ImportFile(folder, result.CsvFile, result.CsvFile.Files[0], result.CsvFile, reportsProvider);
            }
            else throw new OperationCanceledException();
        }

        public async Task ImportRdpFile(SecretFolder folder)
        {
            var request = new SelectFileRequest
            {
                FileExtensions = new List<string> { ".rdp", "All" },
                DefaultFileExtenison = ".rdp"
            };

            var result = await _navigationService.Navigate<
                SelectFileDialogViewModel, SelectFileRequest, SelectFileResponse>(request);

            if (result.Result)
            {
                RdcManFile rdcManFile = new RdcManFile();
                rdcManFile.Files = result.Files;

                // Casting null to CsvFile makes the compiler pick the CsvFile overload of
                // FindReportForImport, because an RDP import has no CSV settings to pass.
                var reportsProvider = _importReportProviderFactory.FindReportForImport((CsvFile)null);
                // Unlike the other import methods, the continuation here does not need to resume
                // on the captured synchronization context.
                await ImportFile(folder, rdcManFile, result.Files[0], null, reportsProvider).ConfigureAwait(false);
            }
            else throw new OperationCanceledException();
        }

        public async Task ImportLegacyCsv(SecretFolder folder)
        {
            var result = await _navigationService.Navigate<
                SelectFileDialogViewModel, SelectFileRequest, SelectFileResponse>(new SelectFileRequest
                {
                    FileExtensions = new List<string> { ".csv", "All" },
                    DefaultFileExtenison = ".csv"
                });

            if (result.Result)
            {
                // The legacy format uses fixed settings instead of the user's choices: a header
                // row and a comma delimiter.
                var csvFile = new CsvFile
                {
                    Files = result.Files,
                    IsDevolutionCsv = true,
                    HasHeader = true,
                    Delimeter = ","
                };
                var reportsProvider = _importReportProviderFactory.FindReportForImport(csvFile);
                await ImportFile(folder, csvFile, csvFile.Files[0], csvFile, reportsProvider);
            }
            else throw new OperationCanceledException();
        }

        private Task SendPreparedCsvToServer(SecretFolder folder, ImportFileType fileType)
        {
            // Any type other than the three listed, including undefined enum values, falls through
            // to ImportSecret.
            return fileType switch
            {
                ImportFileType.LegacyDevCsv => ImportLegacyCsv(folder),
                ImportFileType.DevCsv => ImportCsv(folder),
                ImportFileType.DevRdp => ImportRdpFile(folder),
                _ => ImportSecret(folder)
            };
        }
    }
}
