/*
 * Wires the secret-server module into a DryIoc container, mapping each interface to its
 * implementation with a lifetime. Transient types give a new instance on each resolve, singletons
 * are shared for the container's whole life, and scoped session types are shared within one
 * resolution scope.
 */
using DryIoc;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Extensions;
using Dratanor.ConnectionManager.Common.Interfaces.Repository;
using Dratanor.ConnectionManager.SecretServer.Clients;
using Dratanor.ConnectionManager.SecretServer.Connections;

namespace Dratanor.ConnectionManager.SecretServer
{
    public static class ServiceRegistrationExtensions
    {
        /// <summary>
        /// Call this once during container setup, before anything resolves these interfaces; a
        /// second call registers every mapping again.
        /// </summary>
        public static void RegisterSecretServerServices(this DryIoc.IContainer container)
        {
            // The assembly-wide mapping runs before the explicit registrations below, passing this
            // module's own assembly.
            container.RegisterMapping(typeof(ServiceRegistrationExtensions).Assembly);

            //Register Rest API client
            container.Register<ISecretServerClient, SecretServerClient>(Reuse.Transient);

            // Register data provider
            container.Register<ISecretServerDataProvider, SecretServerDataProvider>(Reuse.Transient);

            // Register AccessAlgorythm
            container.Register<IAccessSecretServerAlgorythm, AccessSecretServerAlgorythm>(Reuse.Transient);

            // Register cache for repository
            container.Register<ISecretServerRepositoryCache, SecretServerRepositoryCache>(Reuse.Transient);

            // Register the ConnectionManager 
            container.Register<ISecretServerConnectionManager, SecretServerConnectionManager>(Reuse.Singleton);

            // Register the SessionManager 
            container.Register<ISecretSessionManager, SecretSessionManager>(Reuse.Singleton);

            // Register the RepositoryCacheManager 
            container.Register<ISecretServerRepositoryCacheManager, SecretServerRepositoryCacheManager>(Reuse.Singleton);

            // Register the SessionInfo 
            container.Register<IInternalSecretSession, SecretSession>(Reuse.Scoped);

            // Register the SoapServiceClient 
            container.Register<ISoapServiceClient, SoapServiceClient>(Reuse.Scoped);

            // Register the SessionBackgroundWork 
            container.Register<ISecretServerSessionBackgroundWork, SecretServerSessionBackgroundWork>(Reuse.Scoped);

            // Register the SynchronizedDateTimeProvider 
            container.Register<ISynchronizedDateTimeProvider, SynchronizedDateTimeProvider>(Reuse.Scoped);

            // Connections are transient, so each consumer gets its own connection object rather
            // than sharing one.
            container.Register<IPlatformConnection, PlatformConnection>(Reuse.Transient);
            container.Register<ISecretServerConnection, SecretServerConnection>(Reuse.Transient);

            // Keyed by the enum member's name, "SecretServer", so a consumer must resolve the
            // adapter with that exact string key, and other repository types can register their
            // own adapters under different keys.
            container.Register<ISecretRepositoryAdapter, SecretRepositoryAdapter>(Reuse.Transient, serviceKey: SecretRepositoryType.SecretServer.ToString());
        }
    }
}
