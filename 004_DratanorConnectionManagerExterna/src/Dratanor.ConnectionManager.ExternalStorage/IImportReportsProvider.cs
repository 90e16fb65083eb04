/*
 * Declares the report writers for an import: one writes a report of failed records, the other a
 * report of applied defaults. Both take the output path, the CSV settings, the converted content
 * and the import result.
 */
using Dratanor.ConnectionManager.Common.Models.Import;
using Dratanor.ConnectionManager.ExternalStorage.Models;
using System.Threading.Tasks;

namespace Dratanor.ConnectionManager.ExternalStorage
{
    public interface IImportReportsProvider
    {
        #region Public Methods

        Task CreateFailedImportReport(
            string filePath,
            CsvFile storageSettings,
            IExternalStorageContent contentWithReport,
            ImportResult importResult);

        Task CreateDefaultsReport(
            string filePath,
            CsvFile storageSettings,
            IExternalStorageContent contentWithReport,
            ImportResult importResult);

        #endregion Public Methods

    }
}
