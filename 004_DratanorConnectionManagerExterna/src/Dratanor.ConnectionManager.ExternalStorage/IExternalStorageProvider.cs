/*
 * Declares the entry point that either opens an external store or finds an import report provider,
 * each chosen from a possibly null settings object deriving from StorageSettings.
 */
using Dratanor.ConnectionManager.ExternalStorage.Models;

namespace Dratanor.ConnectionManager.ExternalStorage
{
    /// <summary>
    /// Provides access to External Storage and related methods
    /// </summary>
    public interface IExternalStorageProvider
    {
        IExternalStorage OpenStorage<TStorageSettings>(TStorageSettings? settings)
            where TStorageSettings : StorageSettings;

        IImportReportsProvider FindReportForImport<TStorageSettings>(TStorageSettings? settings)
            where TStorageSettings : StorageSettings;

    }
}
