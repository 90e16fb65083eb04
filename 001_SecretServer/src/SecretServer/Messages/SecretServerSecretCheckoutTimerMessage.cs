using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.SecretServer.Models;
using MvvmCross.Plugin.Messenger;

namespace Dratanor.ConnectionManager.SecretServer.Messages
{
    /// <summary>
    /// Only SecretId is set by the constructor. SecretData, SecretServerSecret and Interval start
    /// null, and the three flags start false until the publisher sets them.
    /// </summary>
    public class SecretServerSecretCheckoutTimerMessage : MvxMessage
    {
        /// <summary>
        /// Create a new instance of the <see cref="SecretServerSecretCheckoutTimerMessage" /> class.
        /// </summary>
        /// <param name="sender">Object instance publishing the message</param>
        /// <param name="secretId">The secret identifier.</param>
        public SecretServerSecretCheckoutTimerMessage(object sender, string secretId)
            : base(sender)
        {
            // Interval is a nullable int, so a subscriber has to tell null apart from zero. The
            // three flags are separate booleans, and nothing here keeps them exclusive.
            SecretId = secretId;
        }

        /// <summary>
        /// Gets or sets a <see cref="SecretData"/> item.
        /// </summary>
        public SecretData SecretData { get; set; }

        /// <summary>
        /// Gets or sets a <see cref="SecretServerSecret"/> item.
        /// </summary>
        public SecretServerSecret SecretServerSecret { get; set; }

        /// <summary>
        /// Gets the secret id.
        /// </summary>
        public string SecretId { get; private set; }

        /// <summary>
        /// Gets or sets a checkout interval to update.
        /// </summary>
        public int? Interval { get; set; }

        /// <summary>
        /// Gets or sets a value indicated that the checkout timer was stopped since the secret was checked out by another user.
        /// </summary>
        public bool CheckedoutByAnotherUser { get; set; }

        /// <summary>
        /// Gets or sets a vlaue indicating if the secret access is no longer permitted.
        /// </summary>
        public bool SecretAccessDenied { get; set; }

        /// <summary>
        /// Gets or sets a value indicating if the checkout timer was stopped by some reason.
        /// </summary>
        public bool TimerTerminated { get; set; }

    }
}
