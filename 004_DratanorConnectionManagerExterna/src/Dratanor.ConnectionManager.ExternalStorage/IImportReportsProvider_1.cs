using Dratanor.ConnectionManager.ExternalStorage.Models;

namespace Dratanor.ConnectionManager.ExternalStorage
{
    /// <summary>
    /// The import reports provider for one kind of storage settings, as the provider resolves it.
    /// </summary>
    public interface IImportReportsProvider<TStorageSettings> : IImportReportsProvider where TStorageSettings : StorageSettings
    {
    }
}
