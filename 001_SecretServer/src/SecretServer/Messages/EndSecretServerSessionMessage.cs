using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.SecretServer.Constants;
using MvvmCross.Plugin.Messenger;

namespace Dratanor.ConnectionManager.SecretServer.Messages
{
    /// <summary>
    /// Published through the MvvmCross messenger when a session has to end. The constructor sets
    /// only some fields: ErrorLink, ErrorLinkText, ErrorTitle, Reason and AccessSecretError keep
    /// their defaults unless the publisher assigns them. Reason therefore stays Unknown (0).
    /// </summary>
    public class EndSecretServerSessionMessage : MvxMessage
    {
        /// <summary>
        /// Create a new instance of the <see cref="EndSecretServerSessionMessage" /> class.
        /// </summary>
        /// <param name="sender">Object instance publishing the message</param>
        /// <param name="session">The <see cref="ISecretSession" />.</param>
        /// <param name="message">Error message</param>
        /// <param name="secret">The secret, if any.</param>
        public EndSecretServerSessionMessage(object sender, ISecretSession session, string message, SecretServerSecret secret = null)
            : base(sender)
        {
            Session = session;
            // The message argument becomes ErrorMessage and is the only error text the constructor
            // fills in.
            ErrorMessage = message;
            // secret is optional and defaults to null, so subscribers must allow for a message
            // without a secret.
            SecretServerSecret = secret;
        }

        /// <summary>
        /// Gets the session to terminate.
        /// </summary>
        public ISecretSession Session { get; private set; }

        /// <summary>
        /// Gets or sets an error message.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets an error link.
        /// </summary>
        public string ErrorLink { get; set; }

        /// <summary>
        /// Gets or sets an error link text.
        /// </summary>
        public string ErrorLinkText { get; set; }

        /// <summary>
        /// Gets or sets an communication window title.
        /// </summary>
        public string ErrorTitle { get; set; }

        /// <summary>
        /// Gets or sets the secret.
        /// </summary>
        public SecretServerSecret SecretServerSecret { get; set; }

        /// <summary>
        /// Gets or sets an ended session reason.
        /// </summary>
        public EndSecretServerSessionReason Reason { get; set; }

        /// <summary>
        /// Gets or sets the secret access error if any.
        /// </summary>
        public AccessSecretError AccessSecretError { get; set; }

        /// <summary>
        /// Enumeration represents a reason of the ended SS session.
        /// </summary>
        public enum EndSecretServerSessionReason
        {
            /// <summary>
            /// Unknown reason of the ended SS session.
            /// </summary>
            Unknown = 0,

            /// <summary>
            /// Secret Server session expired.
            /// </summary>
            Expired = 1,

            /// <summary>
            /// The secret was checked in by "Force Check In" operation on the site.
            /// </summary>
            ForceCheckIn = 2,
        }
    }
}
