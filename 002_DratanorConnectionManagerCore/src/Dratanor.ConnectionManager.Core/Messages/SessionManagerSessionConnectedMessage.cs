/*
 * Declares a sealed MvvmCross messenger message carrying a session id and a group id. The
 * constructor's groupId parameter is exposed as SecretGroupId.
 */
using MvvmCross.Plugin.Messenger;

namespace Dratanor.ConnectionManager.Core.Messages
{
    public sealed class SessionManagerSessionConnectedMessage : MvxMessage
    {
        public SessionManagerSessionConnectedMessage(object sender, string sessionId, string groupId) : base(sender)
        {
            SessionId = sessionId;
            SecretGroupId = groupId;
        }

        public string SessionId { get; private set; }

        public string SecretGroupId { get; private set; }
    }
}
