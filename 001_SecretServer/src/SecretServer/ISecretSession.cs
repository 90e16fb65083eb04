/*
 * Declares the state held for a Secret Server session: the secret in two models, the Secret Server
 * and local session ids, the source and target computer names, the recording flags, the launcher,
 * the prompt field value, an optional site id and the IsMapped flag.
 */
using Dratanor.ConnectionManager.Common.Models;

namespace Dratanor.ConnectionManager.SecretServer
{
    public interface ISecretSession
    {
        SecretServerSecret SecretServerSecret { get; set; }
        Secret Secret { get; set; }
        string SecretServerSessionId { get; set; }
        string SessionId { get; set; }
        string ComputerName { get; set; }
        string TargetComputerName { get; set; }
        bool ShowRecordingIndicator { get; set; }
        bool SessionRecordingRequired { get; set; }

        SecretLauncher Launcher { get; set; }

        string PromptFieldValue { get; set; }

        int? SiteId { get; set; }

        /// <summary>
        /// Indicates if session is already mapped (started and created) within a secret server
        /// </summary>
        bool IsMapped { get; set; }
    }
}
