/*
 * Declares a sealed MvvmCross messenger message carrying a session id, a group id exposed as
 * SecretGroupId, and a secret id. When the secret id is omitted, it defaults to an empty string
 * rather than null.
 */
using MvvmCross.Plugin.Messenger;

namespace Dratanor.ConnectionManager.Core.Messages
{
    public sealed class SessionManagerSessionClosedMessage : MvxMessage
    {
        public SessionManagerSessionClosedMessage(object sender, string sessionId, string groupId , string secretId = "") : base(sender)
        {
            SessionId = sessionId;
            SecretGroupId = groupId;
            SecretId = secretId;
        }

        public string SessionId { get; private set; }

        public string SecretGroupId { get; private set; }

        public string SecretId { get; private set; }
    }
}
