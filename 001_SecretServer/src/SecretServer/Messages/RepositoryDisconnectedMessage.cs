/*
 * MvvmCross messenger message saying that the repository with the given id was disconnected, with
 * an optional reason text.
 */
using MvvmCross.Plugin.Messenger;

namespace Dratanor.ConnectionManager.SecretServer.Messages
{
    public class RepositoryDisconnectedMessage : MvxMessage
    {

        public RepositoryDisconnectedMessage(object sender, string repositoryId, string disconnectReason = null)
            : base(sender)
        {
            RepositoryId = repositoryId;
            DisconnectReason = disconnectReason;
        }

        public string RepositoryId { get; private set; }

        /// <summary>
        /// Null when the publisher omits the reason, because the constructor parameter defaults to
        /// null.
        /// </summary>
        public string DisconnectReason { get; private set; }
    }
}
