using MvvmCross.Plugin.Messenger;
namespace Dratanor.ConnectionManager.SecretServer.Messages
{
    /// <summary>
    /// All three values keep public setters, unlike the read-only ids in the repository messages.
    /// </summary>
    public class SecretServerAccessTokenWillExpireMessage : MvxMessage
    {
        /// <summary>
        /// Create a new instance of the <see cref="SecretServerAccessTokenWillExpireMessage" /> class.
        /// </summary>
        /// <param name="sender">Object instance publishing the message</param>
        /// <param name="repositoryId">The repository Id.</param>
        /// <param name="repositoryName">The repository Name.</param>
        /// <param name="time">The access token expire time.</param>
        public SecretServerAccessTokenWillExpireMessage(object sender, string repositoryId, string repositoryName, int time)
            : base(sender)
        {
            RepositoryId = repositoryId;
            RepositoryName = repositoryName;
            // Time counts seconds, not minutes as in InactivitySecretServerSessionMessage. For
            // example, 120 is two minutes, and it is an int, not a point in time.
            Time = time;
        }

        /// <summary>
        /// Gets or sets the repository identifier.
        /// </summary>
        public string RepositoryId { get; set; }

        /// <summary>
        /// Gets or sets the repository name.
        /// </summary>
        public string RepositoryName { get; set; }

        /// <summary>
        /// Gets or sets the time in seconds.
        /// </summary>
        public int Time { get; set; }
    }
}
