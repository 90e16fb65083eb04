using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.SecretServer;

namespace Dratanor.ConnectionManager.Core.ViewModels.Sessions
{
    /// <summary>
    /// Container class to use when parms are needed for creation
    /// of an external application session (VM).
    ///
    /// Note: This useful for Launchers.
    /// </summary>
    public class CreateSecretServerExternalAppSessionRequest :
        CreateSecretServerSessionRequest<ExternalApplicationSecret>
    {
        /// <summary>
        /// Creates a <see cref="CreateSecretServerExternalAppSessionRequest"/>.
        /// </summary>
        /// <param name="secret">Secret Server secret</param>
        /// <param name="secretSession">SS session</param>
        public CreateSecretServerExternalAppSessionRequest(
            SecretServerSecret secret,
            ISecretSession secretSession,
            string sessionId,
            Common.Models.Groups.SecretGroup group)
            : base(secret, secretSession, sessionId, group)
        {
            // Connection is read through this session, so it must hold an
            // ExternalApplicationSecret. Any other secret type makes Connection null rather than
            // throwing.
            SecretSession = secretSession;
        }
    }
}
