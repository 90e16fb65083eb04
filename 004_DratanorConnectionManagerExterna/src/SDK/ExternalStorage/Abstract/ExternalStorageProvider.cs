/*
 * Resolves storages from the DryIoc container by settings type; OpenStorage opens the resolved
 * storage with the given settings before returning it, so callers receive one ready for
 * ReadAllContent.
 */
using Dratanor.ConnectionManager.ExternalStorage;
using Dratanor.ConnectionManager.ExternalStorage.Models;
using DryIoc;

namespace Mappings
{
    internal sealed class ExternalStorageProvider : IExternalStorageProvider
    {
        private readonly IResolverContext _container;

        public ExternalStorageProvider(IResolverContext container)
        {
            _container = container;
        }

        public IExternalStorage OpenStorage<TStorageSettings>(TStorageSettings settings) where TStorageSettings : StorageSettings
        {
            // Needs a registration for exactly IExternalStorage of this settings type, or the
            // resolve throws.
            var storage = _container.Resolve<IExternalStorage<TStorageSettings>>();
            storage.Open(settings);
            return storage;
        }

        public IImportReportsProvider FindReportForImport<TStorageSettings>(TStorageSettings settings) where TStorageSettings : StorageSettings
        {
            return _container.Resolve<ImportReportFinder<TStorageSettings>>();
        }
    }
}
