/*
 * Resolves storage services from the DryIoc resolver context by the settings type. OpenStorage
 * resolves the matching storage, opens it with the settings and then returns it.
 * FindReportForImport uses the settings only to pick the generic type. Both throw when nothing is
 * registered for that type.
 */
using DryIoc;

using Dratanor.ConnectionManager.ExternalStorage.Models;

namespace Dratanor.ConnectionManager.ExternalStorage
{
    /// <inheritdoc />
    internal sealed class ExternalStorageProvider : IExternalStorageProvider
    {
        private readonly IResolverContext scope;

        public ExternalStorageProvider(IResolverContext scope)
        {
            this.scope = scope;
        }

        /// <inheritdoc />
        public IExternalStorage OpenStorage<TStorageSettings>(TStorageSettings settings) where TStorageSettings : StorageSettings
        {
            var externalStorage = scope.Resolve<IExternalStorage<TStorageSettings>>(IfUnresolved.Throw);
            externalStorage.Open(settings);

            return externalStorage;
        }

        /// <inheritdoc />
        public IImportReportsProvider FindReportForImport<TStorageSettings>(TStorageSettings settings) where TStorageSettings : StorageSettings
        {
            return scope.Resolve<IImportReportsProvider<TStorageSettings>>(IfUnresolved.Throw);
        }
    }
}
