using MvvmCross.Plugin.Messenger;

namespace Dratanor.ConnectionManager.SecretServer.Messages
{
    /// <summary>
    /// Same shape as EndSecretServerSessionMessage, but the text is in Message, not ErrorMessage,
    /// and there is no reason, link or secret.
    /// </summary>
    public class WarningSecretServerSessionMessage : MvxMessage
    {
        /// <summary>
        /// Create a new instance of the <see cref="WarningSecretServerSessionMessage" /> class.
        /// </summary>
        /// <param name="sender">Object instance publishing the message</param>
        /// <param name="session">The session.</param>
        /// <param name="message">The warning message.</param>
        public WarningSecretServerSessionMessage(object sender, ISecretSession session, string message)
            : base(sender)
        {
            Session = session;
            // Session is read-only after construction, while Message can still be reassigned.
            Message = message;
        }

        /// <summary>
        /// Gets the session to terminate.
        /// </summary>
        public ISecretSession Session { get; private set; }

        /// <summary>
        /// Gets or sets an error message.
        /// </summary>
        public string Message { get; set; }
    }
}
