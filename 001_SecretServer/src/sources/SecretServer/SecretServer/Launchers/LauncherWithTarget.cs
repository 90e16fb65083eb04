using System.Threading.Tasks;
using AutoMapper;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Models;
using DryIoc;

namespace Dratanor.ConnectionManager.SecretServer.Launchers;

/// <summary> Launcher with target.</summary>

internal abstract class LauncherWithTarget : LauncherBase
{
    /// <summary>
    /// Stands in for the target computer when the secret itself has none.
    /// </summary>
    private readonly string promptFieldValue;
    private readonly int? siteId;

    /// <summary> Initializes a new instance of the LauncherWithTarget class.</summary>
    ///
    /// <param name="secret">                The secret.</param>
    /// <param name="repository">            The repository.</param>
    /// <param name="mapper">                The mapper.</param>
    /// <param name="scope">                 The scope.</param>
    /// <param name="appSettings">           The application settings.</param>
    /// <param name="promptFieldValue">      The prompt field value.</param>
    /// <param name="siteId">                Identifier for the site.</param>

    protected LauncherWithTarget(SecretServerSecret secret, SecretServerRepository repository, IMapper mapper,
        IResolverContext scope, IAppSettings appSettings, string promptFieldValue, int? siteId)
        : base(secret, repository, mapper, scope, appSettings)
    {
        // Not checked here. If it is null or empty and the secret has no computer name, the
        // session gets that same value.
        this.promptFieldValue = promptFieldValue;
        this.siteId = siteId;
    }

    /// <summary> Creates a session.</summary>
    ///
    /// <returns> The new session.</returns>

    public override async Task<IInternalSecretSession> CreateSession()
    {
        // The base class builds the session first, and this override only sets the computer name
        // afterwards.
        var session = await base.CreateSession();
        // The prompted value is used when the secret has no computer name stored.
        session.ComputerName = string.IsNullOrEmpty(session.Secret.ComputerName)
            ? promptFieldValue
            : session.Secret.ComputerName;
        return session;
    }
}
