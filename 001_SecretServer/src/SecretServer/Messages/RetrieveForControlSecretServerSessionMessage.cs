using MvvmCross.Plugin.Messenger;

namespace Dratanor.ConnectionManager.SecretServer.Messages
{
    public class RetrieveForControlSecretServerSessionMessage : MvxMessage
    {
        /// <summary>
        /// Create a new instance of the <see cref="RetrieveForControlSecretServerSessionMessage" /> class.
        /// </summary>
        /// <param name="sender">Object instance publishing the message</param>
        /// <param name="sessionId">The id of the session the access token is retrieved for.</param>
        /// <param name="accessToken">The access token.</param>
        public RetrieveForControlSecretServerSessionMessage(object sender, string sessionId, string accessToken)
            : base(sender)
        {
            SessionId = sessionId;
            AccessToken = accessToken;
        }

        /// <summary>
        /// Gets the id of the session.
        /// </summary>
        public string SessionId { get; private set; }

        /// <summary>
        /// Gets the access token.
        /// </summary>
        public string AccessToken { get; private set; }
    }
}
