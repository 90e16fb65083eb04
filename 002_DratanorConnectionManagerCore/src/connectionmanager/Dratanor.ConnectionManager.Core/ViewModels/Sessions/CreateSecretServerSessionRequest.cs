using Dratanor.ConnectionManager.Common.Models;

using Dratanor.ConnectionManager.SecretServer;

namespace Dratanor.ConnectionManager.Core.ViewModels.Sessions
{
    /// <summary>
    /// Container class to use when parms are needed for creation
    /// of an SS session (VM).
    /// </summary>
    public class CreateSecretServerSessionRequest<TConnection>
        : CreateSessionRequest<SecretServerSecret>
        where TConnection
            : Secret
    {
        /// <summary>
        /// Creates a <see cref="CreateSecretServerSessionRequest{TConnection}"/>.
        /// </summary>
        /// <param name="secret">Secret Server secret</param>
        /// <param name="group">Secret group</param>
        /// <param name="secretSession">SS session</param>
        public CreateSecretServerSessionRequest(
            SecretServerSecret secret,
            ISecretSession secretSession,
            string sessionId,
            Common.Models.Groups.SecretGroup group)
            : base(secret, sessionId, group)
        {
            // This is kept apart from Secret. Secret is the SecretServerSecret given to the base,
            // while Connection reads the typed secret from this session.
            SecretSession = secretSession;
        }

        /// <summary>
        /// The <see cref="ISecretSession"/> with the
        /// specific connection type.
        /// </summary>
        public ISecretSession SecretSession
        {
            // Connection is computed on every read. Setting another session here changes what
            // Connection returns, and a null session makes Connection throw.
            get;
            set;
        }

        /// <summary>
        /// The target connection (actual <typeparamref name="TConnection"/>).
        /// </summary>
        public TConnection Connection
            => SecretSession.Secret as TConnection;
    }
}
