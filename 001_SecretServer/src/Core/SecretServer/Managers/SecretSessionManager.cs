/*
 * Tracks open Secret Server sessions, each created by a launcher and kept with its own resolver
 * scope in a concurrent dictionary keyed by the session id. OpenSession connects to the
 * repository, asks the server for launch data, then RegisterSession initialises the launcher,
 * creates the session, starts its worker and stores it. Later calls resolve the session's
 * background work from that stored scope to report client connect, stop recording or disconnect.
 * CloseSession removes the entry, deletes any created files and disposes the scope.
 * Session-connector launches are never stored, so every per-session call returns early for them.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.SecretServer.Exceptions;
using Dratanor.ConnectionManager.SecretServer.Launchers;
using Dratanor.ConnectionManager.SecretServer.Models;
using Dratanor.ConnectionManager.SecretServer.Models.SecretServer;
using Dratanor.ConnectionManager.SecretServer.Utils;
using DryIoc;
using Microsoft.Extensions.Logging;
using MvvmCross.Base;
using SoapServiceModels = Dratanor.ConnectionManager.SecretServer.Models.SoapService;

namespace Dratanor.ConnectionManager.SecretServer;

internal class SecretSessionManager : ISecretSessionManager
{
    private readonly IResolverContext                                            scope;
    private readonly AutoMapper.IMapper                                          mapper;
    private readonly IMvxJsonConverter                                           jsonSerializer;
    private readonly IAppSettings                                                appSettings;
    private readonly ILogger<SecretSessionManager>                               logger;
    private readonly LauncherFactory                                             launcherFactory;
    /// <summary>
    /// Holds only sessions added by RegisterSession, keyed by SecretServerSessionId; a repeated id
    /// replaces the earlier entry, and CloseSession is the only place that removes one.
    /// </summary>
    private readonly ConcurrentDictionary<string, IInternalSecretSession> sessions = new ConcurrentDictionary<string, IInternalSecretSession>();

    public SecretSessionManager(
        IResolverContext                           scope,
        AutoMapper.IMapper                         mapper,
        IMvxJsonConverter                          jsonSerializer,
        IAppSettings                               appSettings,
        ILogger<SecretSessionManager>              logger,
        ITrainingManager                           trainingManager
    )
    {
        this.scope          = scope;
        this.mapper         = mapper;
        this.jsonSerializer = jsonSerializer;
        this.logger         = logger;
        this.appSettings    = appSettings;
        // The training manager is passed only to the factory, which builds every launcher used
        // here.
        this.launcherFactory = new LauncherFactory(scope, mapper, appSettings, trainingManager);
    }

    /// <summary>
    /// Send notification to background task to start screen capturions
    /// </summary>
    /// <param name="session"></param>
    /// <param name="screenshotProvider"></param>
    /// <returns></returns>
    public async Task UpdateSessionClientConnected(ISecretSession session, IScreenshotProvider screenshotProvider)
    {
        // Unlike StopSessionRecording, a missing or unregistered session is an error here rather
        // than a silent no-op.
        if (session is null)
            throw new ArgumentNullException(nameof(session));

        if (session.Launcher.IsSessionConnector)
            return;

        if (sessions.TryGetValue(session.SecretServerSessionId, out var sessionScope))
        {
            var backgroundProcess = sessionScope.Scope.Resolve<ISecretServerSessionBackgroundWork>();

            await backgroundProcess.UpdateSessionClientConnected(screenshotProvider);
        }
        else
            throw new InvalidOperationException($"Background work process launcher session {session.SecretServerSessionId} is not found");
    }

    /// <summary>
    /// Stop screen recording for the secret session
    /// </summary>
    /// <param name="session"></param>
    /// <returns></returns>
    public async Task StopSessionRecording(ISecretSession session)
    {
        if (session is null || session.Launcher.IsSessionConnector)
            return;

        if (sessions.TryGetValue(session.SecretServerSessionId, out var sessionScope))
        {
            var backgroundProcess = sessionScope.Scope.Resolve<ISecretServerSessionBackgroundWork>();

            await backgroundProcess.StopSessionRecording();
        }
    }

    /// <summary>
    /// Close session on app, delete the files created for it and notify the background work that the client disconnected
    /// Dispose the session scope
    /// </summary>
    /// <param name="session"></param>
    /// <returns></returns>
    public async Task CloseSession(ISecretSession session)
    {
        if (session is null)
            throw new ArgumentNullException(nameof(session));

        if (session.Launcher.IsSessionConnector)
            return;

        // TryRemove runs first, so a second close of the same session finds nothing and does
        // nothing.
        if (sessions.TryRemove(session.SecretServerSessionId, out var sessionScope))
        {
            if (session.Secret is ExternalApplicationSecret externalSecret && externalSecret.FilesToCreate is not null && externalSecret.FilesToCreate.Any())
            {
                // Deletions run concurrently, and each failure is logged, not thrown, so the
                // disconnect notice and scope disposal still happen when a file cannot be removed.
                await Task.WhenAll(externalSecret.FilesToCreate.Select(async file =>
                {
                    try
                    {
                        await FileUtils.DeleteFileAsync(file);
                    }
                    catch (Exception ex)
                    {
                        logger.LogError(ex, $"Failed to delete file {file}");
                    }
                }));
            }

            // The background work is resolved and notified before the scope is disposed, because
            // it comes from that scope.
            var backgroundProcess = sessionScope.Scope.Resolve<ISecretServerSessionBackgroundWork>();

            await backgroundProcess.UpdateSessionClientDisconnected();

            sessionScope.Scope.Dispose();
        }
    }

    /// <summary>
    /// Open new session for the secret and store launcher instance into sessions dictionary
    /// </summary>
    /// <param name="repository">Selected repository</param>
    /// <param name="secret">Selected secret</param>
    /// <param name="launcher">Selected launcher</param>
    /// <returns></returns>
    public async Task<ISecretSession> OpenSession(SecretServerRepository repository, SecretServerSecret secret, SecretLauncher launcher, string promptFieldValue, int? siteId)
    {
        if (repository is null)
            throw new ArgumentNullException(nameof(repository));

        if (secret is null)
            throw new ArgumentNullException(nameof(secret));

        if (launcher is null)
            throw new ArgumentNullException(nameof(launcher));

        // A locked repository is refused before any launcher is created or any server call is
        // made.
        if (repository.IsLocked)
            throw new InvalidOperationException();

        if (launcher.IsPromptField)
        {
            // A prompt launcher needs a non-empty value; null and an empty string are both
            // rejected.
            if (string.IsNullOrEmpty(promptFieldValue))
            {
                throw new ArgumentException(Resources.SecretServer_MissingInputParameterForLauncher, nameof(promptFieldValue));
            }
        }

        return await ProcessOpenSession(repository, secret, launcher, promptFieldValue, siteId).ConfigureAwait(false);
    }

    /// <summary>
    /// Builds a session straight from protocol-handler data, with no server request, and wraps it
    /// in a SecretLauncher typed ProtocolHandlerSecret so it is tracked like any other launched
    /// session.
    /// </summary>
    public async Task<ISecretSession> OpenSession(ProtocolHandlerLauncherSecret secret)
    {
        var launcherData = mapper.Map<LaunchedSecretData>(secret);

        // Set after mapping, so the flag always comes from the secret whatever the map produced.
        launcherData.BypassHttpsErrors = secret.BypassHttpsErrors;

        var launcher = launcherFactory.CreateLauncher(launcherData.LauncherType, secret, null);

        // RegisterSession calls Init again with the same data before creating the session.
        launcher.Init(launcherData);

        var secretLauncher = new SecretLauncher { Type = SecretType.ProtocolHandlerSecret, Name = SecretType.ProtocolHandlerSecret.ToString() };

        return await RegisterSession(launcher, launcherData, secretLauncher).ConfigureAwait(false);
    }

    /// <summary>
    /// Read the token from the launcher data of the protocol handler secret
    /// </summary>
    /// <param name="secret"></param>
    /// <returns></returns>
    public async Task<SecretServerToken> GetTokenFromConnectionManagerLauncher(ProtocolHandlerLauncherSecret secret)
    {
        var launcherData = mapper.Map<LaunchedSecretData>(secret);
        launcherData.BypassHttpsErrors = secret.BypassHttpsErrors;

        var launcher = launcherFactory.CreateLauncher(launcherData.LauncherType, secret, null);

        launcher.Init(launcherData);

        // The cast throws InvalidCastException if the launcher returns data of another type.
        var customLauncherArguments = (SoapServiceModels.CustomLauncherArguments)await launcher.RetriveLauncherData().ConfigureAwait(false);

        return GetTokenFromString(customLauncherArguments);
    }

    /// <summary>
    /// Splits WinProcessArgs on single spaces and reads the word after each recognised flag,
    /// comparing flags case-insensitively by lowering each word first.
    /// </summary>
    public SecretServerToken GetTokenFromString(SoapServiceModels.CustomLauncherArguments launcherArguments)
    {
        var args = launcherArguments.WinProcessArgs;

        SecretServerToken token = new SecretServerToken();		
        var splitted = args.Split(' ');
        // For three words, a flag at index 2 has no following word (2 < 2 is false), so it is
        // skipped and that token field keeps its default; a repeated flag overwrites the earlier
        // value.
        for (var i = 0; i < splitted.Length; i++)
        {
            switch (splitted[i].ToLowerInvariant())
            {
                case Inputs.accessToken:
                    if (i < splitted.Length - 1)
                    {
                        token.AccessToken = splitted[i + 1];
                    }
                    break;
                case Inputs.tokenExpiresOn:
                    if (i < splitted.Length - 1)
                    {
                        // The value is read as a Windows file time in UTC; a non-numeric value
                        // throws FormatException, and one outside the range DateTime can represent
                        // throws ArgumentOutOfRangeException.
                        token.TokenExpiresOn = DateTime.FromFileTimeUtc(long.Parse(splitted[i + 1]));
                    }
                    break;
                case Inputs.refreshToken:
                    if (i < splitted.Length - 1)
                    {
                        token.RefreshToken = splitted[i + 1];
                    }
                    break;
            }
        }

        return token;
    }

    /// <summary>
    /// The order matters: the session must exist before its launcher description is set and the
    /// worker starts, and it is stored last, so if CreateSession throws, nothing is started or
    /// stored.
    /// </summary>
    private async Task<IInternalSecretSession> RegisterSession(LauncherBase launcher, LaunchedSecretData data, SecretLauncher secretLauncher)
    {
        launcher.Init(data);

        var session = await launcher.CreateSession().ConfigureAwait(false);

        session.Launcher = secretLauncher;

        launcher.StartWorker();

        sessions[session.SecretServerSessionId] = session;

        return session;
    }

    private async Task<ISecretSession> ProcessOpenSession(SecretServerRepository repository, SecretServerSecret secret, SecretLauncher launcher, string promptFieldValue, int? siteId)
    {
        // Each launch gets its own launcher, and the server access object is resolved from that
        // launcher's session scope, so the connection belongs to this session only.
        var ss = launcherFactory.CreateLauncher(launcher.Type, secret, repository, null);

        var accessSecretServer = ss.GetSessionScope().Resolve<IAccessSecretServerAlgorythm>();

        await accessSecretServer.Connect(repository).ConfigureAwait(false);

        // Secret and launcher ids are held as strings and parsed here; a non-numeric id throws
        // FormatException before any launch request is sent.
        var request = new LaunchSecretArgs
        {
            SecretId           = int.Parse(secret.Id),
            LauncherId         = int.Parse(launcher.Id),
            PromptFieldValue   = promptFieldValue,
            SiteId             = siteId
        };

        // A session connector gets only a prepared RDP file: the returned session is not
        // registered and no worker starts, which is why the other methods ignore connector
        // sessions.
        if (launcher.IsSessionConnector)
        {
            var result = await accessSecretServer.ExecuteRequest(() => accessSecretServer.Client.PrepareLauncherSession(request)).ConfigureAwait(false);

            if (result is not null)
            {
                // A null file download leaves the RDP content null rather than throwing.
                var rdpSecret = new RdpSecret { RdpFileContent = result.fileDownload?.fileContents };
                var session   = new SecretSession { Secret = rdpSecret, TargetComputerName = rdpSecret.TargetComputerName, ComputerName = rdpSecret.TargetComputerName, SessionId = Guid.Empty.ToString(), SecretServerSecret = secret, Launcher = launcher };
                logger.LogDebug("RDPSecret for target {Computername}", rdpSecret.TargetComputerName);
                return session;
            }

            throw new RequestInternalServerErrorException($"Missing launch data in Secret Server response for SessionLauncher");
        }

        // get launch data from Secret Server API for secret connection
        var data = await accessSecretServer.ExecuteRequest(() => accessSecretServer.Client.LaunchSecret(request)).ConfigureAwait(false);

        if (data is null)
        {
            throw new RequestInternalServerErrorException("Missing launch data in Secret Server response");
        }
        // map received data to client data model
        var launcherData = mapper.Map<LaunchedSecretData>(data);

        // The HTTPS-bypass flag is taken from the live connection, not from the mapped server
        // data.
        launcherData.BypassHttpsErrors = accessSecretServer.Connection.BypassHttpsErrors;

        var newSession = await RegisterSession(ss, launcherData, launcher).ConfigureAwait(false);

        // These are set after registration, on the same object now held in the dictionary, so
        // stored and returned sessions both carry them.
        newSession.SiteId = siteId;
        newSession.PromptFieldValue = promptFieldValue;

        return newSession;
    }
}
