/*
 * Wires the local storage assembly into a DryIoc container. It scans this assembly through
 * RegisterMapping, hands the logger factory to FileHelper, then binds each local storage interface
 * to its implementation. Because every registration uses Reuse.Singleton, each implementation has
 * one shared instance for the container's lifetime. The local secret repository adapter is the
 * only keyed registration, so it must be resolved with its key.
 */
using LocalStorageServices;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Extensions;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Interfaces.Repository;
using Dratanor.ConnectionManager.Common.Interfaces.RecentSecrets;
using Dratanor.ConnectionManager.Common.Interfaces.Secrets;
using Dratanor.ConnectionManager.Common.Interfaces.Security;
using Dratanor.ConnectionManager.Common.Utils;
using Dratanor.ConnectionManager.LocalStorage.Persistence;
using Dratanor.ConnectionManager.LocalStorage.Persistence.Secrets;
using Dratanor.ConnectionManager.LocalStorage.Persistence.Security;
using Dratanor.ConnectionManager.LocalStorage.Providers;
using DryIoc;
using Microsoft.Extensions.Logging;
using MvvmCross.Base;
using MvvmCross.Plugin.Json;

namespace Dratanor.ConnectionManager.LocalStorage
{
    public static class ServiceRegistrationExtensions
    {
        /// <summary>
        /// Register local storage services in container
        /// </summary>
        /// <param name="container">Container to register services in</param>
        public static void RegisterLocalStorageServices(this IContainer container)
        {
            container.RegisterMapping(typeof(ServiceRegistrationExtensions).Assembly);
            // IfUnresolved.ReturnDefault passes null instead of throwing when no ILoggerFactory is
            // registered. This resolve runs before the registrations below.
            FileHelper.SetLoggerFactory(container.Resolve<ILoggerFactory>(IfUnresolved.ReturnDefault));
            // Gives MvvmCross a Newtonsoft-based JSON converter, a library separate from the
            // settings serializer options used elsewhere.
            container.Register<IMvxJsonConverter, MvxNewtonsoftJsonConverter>(Reuse.Singleton);

            container.Register<IEncryptStringAlgorithm, EncryptStringAlgorythm>(Reuse.Singleton);
            container.Register<IEncryptedContentStore, StoragePersistenceAlgorithm>(Reuse.Singleton);
            container.Register<IEncryptedContentFile, EncryptedStoragePersistenceAlgorythm>(Reuse.Singleton);
            container.Register<IContentStore, StorageAlgorithm>(Reuse.Singleton);
            // The settings store is the encrypted file class, so saved settings pass through the
            // IEncryptionAlgorythm registered for that interface.
            container.Register<ISettingsContentStore, EncryptedSettingsFile>(Reuse.Singleton);
            container.Register<ISettingsLocalStorage, SettingsRepository>(Reuse.Singleton);
            // The service type here is the concrete ContentStore type rather than an interface, so
            // consumers must ask for ContentStore itself.
            container.Register<ContentStore, StoragePersistenceStrategy>(Reuse.Singleton);
            container.Register<ILocalStorageFacade, LocalStorageFacade>(Reuse.Singleton);
            container.Register<ILocalStorage, LocalStorageService>(Reuse.Singleton);
            container.Register<IUserSettingsService, SettingsManager>(Reuse.Singleton);
            container.Register<ISecretRepositoriesProvider, SecretRepositoryProvider>(Reuse.Singleton);
            container.Register<IRecentSecretProvider, RecentSecretProvider>(Reuse.Singleton);
            container.Register<IUserSettingsProvider, UserSettingsProvider>(Reuse.Singleton);
            container.Register<IExportContentStore, ExportFileStore>(Reuse.Singleton);
            container.Register<IExportImportLocalStorage, LocalStorageExporter>(Reuse.Singleton);
            // The key is the enum member's string name, for example "Local", and resolving without
            // that key will not pick this adapter.
            container.Register<ISecretRepositoryAdapter, LocalSecretRepositoryAdapter>(Reuse.Singleton,
                serviceKey: SecretRepositoryType.Local.ToString());
        }
    }
}
