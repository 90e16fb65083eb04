using Dratanor.ConnectionManager.Common.Models;

using Dratanor.ConnectionManager.SecretServer;

namespace Dratanor.ConnectionManager.Core.ViewModels.Sessions
{
    /// <summary>
    /// Container class to use when parms are needed for creation
    /// of an SS session (VM).
    /// </summary>
    public class CreateSecretServerSshSessionRequest :
        CreateSecretServerSessionRequest<SshSecret>
    {
        /// <summary>
        /// Creates a <see cref="CreateSecretServerSshSessionRequest"/>.
        /// </summary>
        /// <param name="secret">Secret Server secret</param>
        /// <param name="secretSession">SS session</param>
        public CreateSecretServerSshSessionRequest(
            SecretServerSecret secret,
            ISecretSession secretSession,
            string sessionId,
            Common.Models.Groups.SecretGroup group)
            : base(secret, secretSession, sessionId, group)
        {
            // Connection is read through this session, so it must hold an SshSecret. Any other
            // secret type makes Connection null instead of failing.
            SecretSession = secretSession;
        }
    }
}
