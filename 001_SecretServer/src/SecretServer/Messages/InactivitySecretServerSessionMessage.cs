using MvvmCross.Plugin.Messenger;

namespace Dratanor.ConnectionManager.SecretServer.Messages
{
    /// <summary>
    /// Both timeouts are whole minutes, not TimeSpan values, so convert before timing. For example,
    /// 15 becomes 900 seconds.
    /// </summary>
    public class InactivitySecretServerSessionMessage : MvxMessage
    {
        /// <summary>
        /// Create a new instance of the <see cref="InactivitySecretServerSessionMessage" /> class.
        /// </summary>
        /// <param name="sender">Object instance publishing the message</param>
        /// <param name="session">The session.</param>
        /// <param name="inactivityMinutes">The inactivity timeout in minutes.</param>
        /// <param name="userActionTimeoutMinutes">The user action timeout in minutes.</param>
        public InactivitySecretServerSessionMessage(object sender, ISecretSession session, int inactivityMinutes, int userActionTimeoutMinutes)
            : base(sender)
        {
            // Session is fixed at construction, while both minute values stay settable after the
            // message is built.
            Session = session;
            InactivityMinutes = inactivityMinutes;
            UserActionTimeoutMinutes = userActionTimeoutMinutes;
        }

        /// <summary>
        /// Gets the session to terminate.
        /// </summary>
        public ISecretSession Session { get; private set; }

        /// <summary>
        /// Gets or sets inactivity timeout value in minutes.
        /// </summary>
        public int InactivityMinutes { get; set; }

        /// <summary>
        /// Gets or sets user action timeout value in minutes.
        /// </summary>
        public int UserActionTimeoutMinutes { get; set; }
    }
}
