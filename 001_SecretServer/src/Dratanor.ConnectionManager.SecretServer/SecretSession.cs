/*
 * Holds one secret session's state as plain settable properties with no logic, combining the
 * interface's members with extra ones the interface does not declare.
 */
using Dratanor.ConnectionManager.Common.Models;
using DryIoc;
using Dratanor.ConnectionManager.SecretServer.Launchers;
using Dratanor.ConnectionManager.SecretServer.Models;
using Dratanor.ConnectionManager.SecretServer.Models.SoapService;

namespace Dratanor.ConnectionManager.SecretServer;

internal class SecretSession : IInternalSecretSession
{
    /// <summary>
    /// Assigns nothing, so non-nullable references such as SecretServerSecret or Scope stay null
    /// until a caller sets them.
    /// </summary>
    public SecretSession()
    {
    }

    public string? SecretServerSessionId { get; set; }
    public SecretServerSecret SecretServerSecret { get; set; }
    /// <summary>
    /// Independent of Launcher below; setting one does not change the other.
    /// </summary>
    public LauncherBase Launcher2 { get; set; }

    public Secret Secret { get; set; }
    public EncryptionKeys EncryptionKeys { get; set; }
    public LauncherArguments LauncherArguments { get; set; }

    #region IInternalSecretSession Implementation

    public IResolverContext Scope { get; set; }

    public string? SessionId { get; set; }

    public string ComputerName { get; set; }

    public string TargetComputerName { get; set; }

    public bool ShowRecordingIndicator { get; set; }

    public SecretLauncher Launcher { get; set; }

    public string PromptFieldValue { get; set; }

    public bool SessionRecordingRequired { get; set; }

    public bool BypassHttpsErrors { get; set; }

    public int? SiteId { get; set; }

    public bool IsMapped { get; set; }

    /// <summary>
    /// The array reference is kept as given, so later changes to the caller's array show through
    /// this property.
    /// </summary>
    public byte[] SessionKey { get; set; }

    #endregion
}
