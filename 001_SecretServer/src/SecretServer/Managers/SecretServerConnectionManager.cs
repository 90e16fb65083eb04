/*
 * Keeps a cache of vault connections keyed by repository id and creates them on demand, with one
 * semaphore guarding creation and publication. GetSharedConnection looks in the cache, and on a
 * miss CreateSecretServerConnection builds a connection through CreateConnection (TLS check, then
 * resolving the platform or secret server connection type). It first tries stored credentials and
 * falls back to interactive connect through the assistance service. Messenger subscriptions drop
 * one entry when a repository disconnects and swap in an empty cache when local storage unloads.
 * GetVaultType probes health-check endpoints over HTTP, optionally with a client certificate
 * chosen from settings or from a per-user thumbprint map.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using DryIoc;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using Dratanor.ConnectionManager.Common;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Exceptions;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Interfaces.Security;
using Dratanor.ConnectionManager.Common.Managers;
using Dratanor.ConnectionManager.Common.Messages;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Models.Security;
using Dratanor.ConnectionManager.Common.Network;
using Dratanor.ConnectionManager.SecretServer.Connections;
using Dratanor.ConnectionManager.SecretServer.Exceptions;
using Dratanor.ConnectionManager.SecretServer.Messages;

namespace Dratanor.ConnectionManager.SecretServer;

internal class SecretServerConnectionManager : ISecretServerConnectionManager
{
    private readonly IMapper mapper;
    private readonly IResolverContext scope;
    private readonly ISecretServerConnectAssistance secretServerConnectAssistance;
    private readonly IMvxMessenger messenger;
    private readonly ITlsValidatonManager tlsValidatonManager;
    private readonly ILoggerFactory loggerFactory;
    private readonly ILogger<SecretServerConnectionManager> log;

    /// <summary>
    /// Holding the tokens in fields keeps both subscriptions alive for the manager's lifetime,
    /// because MvvmCross drops a subscription once its token is collected.
    /// </summary>
    private readonly MvxSubscriptionToken localStorageUnloadedMessageMessageToken;
    private readonly MvxSubscriptionToken repositoryDisconnectedMessageToken;

    private readonly IAppSettings appSettings;
    private readonly IBrowserManager browserManager;
    private readonly IMvxNavigationService navigationService;
    private readonly IBrowserLoginManager externalBrowserLoginManager;

    /// <summary>
    /// Binary lock that serializes CreateSecretServerConnection and PublishConnection.
    /// SemaphoreSlim is not reentrant, so code running while it is held must not wait on it again.
    /// </summary>
    private readonly SemaphoreSlim syncConnect = new SemaphoreSlim(1, 1);

    /// <summary>
    /// Resolved lazily in GetVaultType(string), and only when a certificate provider setting is
    /// configured.
    /// </summary>
    private IUserCertificateProvider certificateProvider;

    /// <summary>
    /// Not readonly because LocalStorageUnloadedAction replaces the whole dictionary rather than
    /// clearing it.
    /// </summary>
    private ConcurrentDictionary<string, IVaultConnection> connections =
        new ConcurrentDictionary<string, IVaultConnection>();

    public SecretServerConnectionManager(IResolverContext scope, IMapper mapper, IMvxMessenger messenger,
        ISecretServerConnectAssistance secretServerConnectAssistance,
        ITlsValidatonManager tlsValidatonManager, ILoggerFactory loggerFactory,
        IAppSettings appSettings, IBrowserManager browserManager, IMvxNavigationService navigationService,
        IBrowserLoginManager externalBrowserLoginManager)
    {
        this.externalBrowserLoginManager = externalBrowserLoginManager;
        this.mapper = mapper;
        this.scope = scope;
        this.secretServerConnectAssistance = secretServerConnectAssistance;
        this.messenger = messenger;
        this.appSettings = appSettings;
        this.tlsValidatonManager = tlsValidatonManager;
        this.loggerFactory = loggerFactory;
        this.browserManager = browserManager;
        this.navigationService = navigationService;

        log = loggerFactory.CreateLogger<SecretServerConnectionManager>();

        // Storage-unload messages are delivered on the main thread, while disconnect messages use
        // the default delivery thread.
        localStorageUnloadedMessageMessageToken =
            messenger.SubscribeOnMainThread<LocalStorageUnloadedMessage>(LocalStorageUnloadedAction);
        repositoryDisconnectedMessageToken =
            messenger.Subscribe<RepositoryDisconnectedMessage>(RepositoryDisconnectedAction);
    }

    private void RepositoryDisconnectedAction(RepositoryDisconnectedMessage message)
    {
        // Removes the entry without closing the connection. An id that is not cached is a no-op.
        connections.TryRemove(message.RepositoryId, out _);
    }

    private void LocalStorageUnloadedAction(LocalStorageUnloadedMessage obj)
    {
        // Connections held only by the old dictionary are not closed here.
        connections = new ConcurrentDictionary<string, IVaultConnection>();
    }

    public async Task<IVaultConnection> GetSharedConnection(SecretServerRepository repository)
    {
        if (string.IsNullOrEmpty(repository.Url))
        {
            throw new InvalidOperationException();
        }

        // Lock-free fast path. CreateSecretServerConnection re-checks under the semaphore, so
        // concurrent misses for the same id still create only one connection.
        if (!connections.TryGetValue(repository.Id, out var connection))
        {
            await CreateSecretServerConnection(repository).ConfigureAwait(false);
        }

        // Creation stores its result in the dictionary instead of returning it, so a second lookup
        // is needed. An entry removed in the meantime, for example by a disconnect message,
        // surfaces as ConnectionUnpublishedException.
        if (!connections.TryGetValue(repository.Id, out var connection2))
        {
            throw new ConnectionUnpublishedException(repository.Name);
        }

        return connection2;
    }

    public async Task<IVaultConnection> CreateConnection(SecretServerRepository repository)
    {
        var url = repository.Url;
        // Gives the base Uri a trailing slash: a URL ending in "/SecretServer" becomes
        // "/SecretServer/", and one already ending in "/" is kept as is.
        var text = (url.EndsWith("/") ? url : (url + "/"));
        var uri = new Uri(text);
        var flag = false;
        // Only https URLs are validated, and the check uses the original URL without the added
        // slash. For plain http the bypass flag stays false.
        if (uri.Scheme == Uri.UriSchemeHttps)
        {
            var tlsValidationResult =
                await tlsValidatonManager.Validate(url).ConfigureAwait(false);
            if (tlsValidationResult.IsSuccess)
            {
                flag = tlsValidationResult.BypassHttpsErrors;
            }
            else
            {
                throw new RequestNetworkErrorException(new Exception("The certificate is invalid."));
            }
        }

        // Platform resolves IPlatformConnection, and every other vault type, Unknown included,
        // resolves ISecretServerConnection.
        IVaultConnection vaultConnection = repository.VaultType == VaultType.Platform
            ? Mvx.IoCProvider.Resolve<IPlatformConnection>()
            : Mvx.IoCProvider.Resolve<ISecretServerConnection>();
        // Only initializes the connection with the base Uri and the bypass flag; the caller still
        // has to connect it.
        vaultConnection.Init(uri, flag);
        return vaultConnection;
    }

    public async Task UnpublishConnection(SecretServerRepository repository)
    {
        // Removes first, so a concurrent lookup can no longer return the connection while it is
        // being closed. This path does not take the semaphore.
        if (connections.TryRemove(repository.Id, out var value))
        {
            value.Close();
        }
    }

    public async Task PublishConnection(SecretServerRepository repository, IVaultConnection secretServerConnection)
    {
        await syncConnect.WaitAsync().ConfigureAwait(false);
        try
        {
            // When an entry already exists for the id, a different instance replaces it after the
            // old one is closed, and the same instance is left untouched.
            if (secretServerConnection.Repository.Id != null && connections.ContainsKey(repository.Id))
            {
                if (!ReferenceEquals(secretServerConnection, connections[repository.Id]))
                {
                    connections.TryRemove(repository.Id, out var connection);
                    try
                    {
                        // Errors from Close are swallowed so that the replacement is still stored.
                        connection!.Close();
                    }
                    catch
                    {
                    }

                    connections[repository.Id] = secretServerConnection;
                }
            }
            else
            {
                // A new entry gets its own mapped copy of the repository with PinCode cleared. The
                // cached connection therefore never keeps the pin code or shares the caller's
                // object.
                secretServerConnection.Repository =
                    mapper.Map<SecretServerRepository, SecretServerRepository>(repository);
                secretServerConnection.Repository.PinCode = null;
                connections[repository.Id] = secretServerConnection;
            }
        }
        finally
        {
            syncConnect.Release();
        }
    }

    /// <summary>
    /// Probes the secret server health check first and the platform one only if that probe did not
    /// identify the server. If neither matches, the result stays Unknown, and request exceptions
    /// propagate.
    /// </summary>
    public async Task<VaultType> GetVaultType(HttpClient httpClient)
    {
        var flag = false;
        var result = VaultType.Unknown;
        // BaseAddress must be set on the client; the null-forgiving operator only silences the
        // warning.
        var sSHealthCheckUrl = GetSSHealthCheckUrl(httpClient.BaseAddress!.AbsoluteUri);
        var platformHealthCheckUrl = GetPlatformHealthCheckUrl(httpClient.BaseAddress!.AbsoluteUri);
        var responseMessage = await httpClient.GetAsync(sSHealthCheckUrl).ConfigureAwait(false);
        if (responseMessage.IsSuccessStatusCode)
        {
            var content = await responseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);
            // Without the marker, or on a non-success status, flag stays false and the platform
            // probe runs. With the marker, a body containing the tvault app name means cloud and
            // anything else means on-prem.
            if (content.Contains("<health-check-marker>"))
            {
                if (content.Contains("AppName\":\"tvault"))
                {
                    result = VaultType.SecretServerCloud;
                }
                else
                {
                    result = VaultType.SecretServerOnPrem;
                }

                flag = true;
            }
        }

        if (!flag)
        {
            responseMessage = await httpClient.GetAsync(platformHealthCheckUrl).ConfigureAwait(false);
            // Both conditions are required: a success status with a body lacking "TrustElevate"
            // leaves the result Unknown.
            if (responseMessage.IsSuccessStatusCode &&
                (await responseMessage.Content.ReadAsStringAsync().ConfigureAwait(false)).Contains("TrustElevate"))
            {
                result = VaultType.Platform;
            }
        }

        return result;
    }

    private string GetSSHealthCheckUrl(string baseUrl)
    {
        // A base ending in "/vault/" becomes "/vault/SS/Health/HealthCheck"; trimming avoids a
        // double slash.
        return $"{baseUrl.TrimEnd('/')}/SS/Health/HealthCheck";
    }

    private string GetPlatformHealthCheckUrl(string baseUrl)
    {
        return $"{baseUrl.TrimEnd('/')}/TrustElevate/TenantHealth/Health";
    }

    public async Task<VaultType> GetVaultType(string url)
    {
        try
        {
            // Sends the process user's default credentials with each request.
            HttpClientHandler handler = new HttpClientHandler
            {
                UseDefaultCredentials = true,
            };
            var configValue = appSettings.GetConfigValue(GeneralConfigKey.CertificateClientProvider);
            X509Certificate2 cert = null;
            var provider = ClientCertificateOption.Manual;
            // The trimmed URL is the key in the thumbprint map, for both lookup and storage, so
            // URLs with and without a trailing slash share one entry.
            var tempUrl = url.TrimEnd('/');
            var mappingString = appSettings.GetConfigValue(GeneralConfigKey.CertificateThumbprintMap);
            var thumbprint = GetThumbprint(mappingString, tempUrl);

            if (!string.IsNullOrWhiteSpace(configValue))
            {
                certificateProvider = Mvx.IoCProvider.Resolve<IUserCertificateProvider>();
                // The browser option hands certificate choice to the handler, which then offers
                // available client certificates automatically.
                if (configValue == HttpConstants.CertificateProviderFromBrowser)
                {
                    provider = ClientCertificateOption.Automatic;
                    log.LogDebug("Certificate from OS will be requested by WebView itself");
                }
                else if (configValue == HttpConstants.CertificateProviderFromCMWindow && cert == null)
                {
                    // With no stored thumbprint the user is asked for a certificate, and the
                    // choice is appended per user so the next call uses GetCertByThumbprint. For
                    // example, map "a|X;" with URL "b" and thumbprint Y becomes "a|X;b|Y;".
                    if (string.IsNullOrWhiteSpace(thumbprint))
                    {
                        cert = certificateProvider.GetUserCertificate();
                        if (cert != null)
                        {
                            appSettings.SetConfigPerUserValue(GeneralConfigKey.CertificateThumbprintMap,
                                $"{mappingString}{tempUrl}|{cert.Thumbprint};");
                            log.LogDebug(
                                $"Certificate thumbprint from UI dialog {cert?.Thumbprint}");
                        }
                        else
                        {
                            log.LogDebug(
                                $"Certificate not found from UI dialog - cert==null");
                        }
                    }
                    else
                    {
                        cert = certificateProvider.GetCertByThumbprint(thumbprint);
                        log.LogDebug(
                            $"Certificate thumbprint for client cert {cert?.Thumbprint}");
                    }
                }
            }

            // An explicit certificate goes in the handler's collection under the default Manual
            // option. Without one, the option is Manual, which sends none, or Automatic if the
            // browser setting chose it.
            if (cert != null)
            {
                handler.ClientCertificates.Add(cert);
            }
            else
            {
                handler.ClientCertificateOptions = provider;
            }

            // Probes fail after 30 seconds rather than waiting for the default HttpClient timeout.
            var client = new CMHttpClientLight(handler)
            {
                BaseAddress = new Uri(url),
                Timeout = new TimeSpan(0, 0, 30),
            };
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(
                new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue(
                    System.Net.Mime.MediaTypeNames.Application.Json));
            var vaultType = await GetVaultType(client);
            client.Dispose();
            handler.Dispose();
            return vaultType;
        }
        catch (RequestNetworkSslException)
        {
            throw;
        }
    }

    /// <summary>
    /// Parses "url|thumbprint;" entries and returns the thumbprint of the first entry whose URL
    /// matches case-insensitively. For example, "a|X;b|Y" with URL "B" returns "Y". Entries without
    /// "|" are skipped, and splitting into at most two parts keeps any later "|" in the thumbprint.
    /// </summary>
    private string GetThumbprint(string mappingString, string url)
    {
        if (string.IsNullOrEmpty(mappingString) || string.IsNullOrEmpty(url))
        {
            return null;
        }

        var urlCert = mappingString.Split(new[] { ';' },
            StringSplitOptions.RemoveEmptyEntries);
        foreach (var pair in urlCert)
        {
            var urlCertSplit = pair.Split(new[] { '|' }, 2);
            if (urlCertSplit.Length == 2)
            {
                var key = urlCertSplit[0];
                var value = urlCertSplit[1];

                if (string.Equals(key, url, StringComparison.OrdinalIgnoreCase))
                {
                    return value;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Runs entirely under the semaphore, and the re-check below makes a caller that waited behind
    /// another creator return without creating a duplicate.
    /// </summary>
    private async Task CreateSecretServerConnection(SecretServerRepository repository)
    {
        await syncConnect.WaitAsync();
        try
        {
            if (connections.TryGetValue(repository.Id, out var connection))
            {
                return;
            }

            var isInteractive = false;
            // Repositories that need interactivity skip stored credentials entirely.
            if (repository.NeedInteractivity())
            {
                connection = await InteractiveConnect(repository).ConfigureAwait(false);
                isInteractive = true;
            }
            else
            {
                connection = await CreateConnection(repository);
                // Marked before the attempt, and any exception from the stored-credential connect
                // falls back to interactive connect.
                connection.UsedStoredCredentials = true;
                try
                {
                    await connection.ConnectToSecretServer(repository, null).ConfigureAwait(false);
                }
                catch
                {
                    connection = await InteractiveConnect(repository).ConfigureAwait(false);
                    isInteractive = true;
                }
            }

            // If the connection's settings forbid saving credentials, a connection made silently
            // with stored credentials is replaced by an interactive one.
            if (!connection.ConnectionManagerSettings.AllowSavingSecretServerCredentials &&
                connection.UsedStoredCredentials && !isInteractive)
            {
                connection = await InteractiveConnect(repository).ConfigureAwait(false);
            }

            // Clears the lock flags and applies settings before storing the entry, so other
            // callers see the connection only after this finishes.
            connection.Repository.IsLocked = false;
            connection.Repository.IsUnlocking = false;
            await secretServerConnectAssistance.UpdateSecretServerConnectionAndApplySettings(connection.Repository);
            connections[repository.Id] = connection;
        }
        finally
        {
            syncConnect.Release();
        }
    }

    /// <summary>
    /// Lookup only: never creates a connection, and returns null for a null repository, an empty id
    /// or a miss.
    /// </summary>
    public IVaultConnection TryGetConnection(SecretServerRepository repository)
    {
        if (repository is not null && !string.IsNullOrEmpty(repository.Id) &&
            connections.TryGetValue(repository.Id, out var value))
        {
            return value;
        }

        return null;
    }

    public async Task<IVaultConnection> InteractiveConnect(SecretServerRepository repository,
        IVaultConnection connection = null)
    {
        // An unknown vault type is found by probing the URL and written back onto the caller's
        // repository object.
        if (repository.VaultType == VaultType.Unknown)
        {
            repository.VaultType = await GetVaultType(repository.Url);
        }

        return await secretServerConnectAssistance
            .CreateConnectionWithCustomerAssistance(repository, connection)
            .ConfigureAwait(false);
    }
}
