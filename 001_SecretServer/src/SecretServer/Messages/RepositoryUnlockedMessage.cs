/*
 * MvvmCross messenger message that carries only the id of an unlocked repository; the id cannot
 * change after construction.
 */
using MvvmCross.Plugin.Messenger;

namespace Dratanor.ConnectionManager.SecretServer.Messages
{
    public class RepositoryUnlockedMessage : MvxMessage
    {

        public RepositoryUnlockedMessage(object sender, string repositoryId)
            : base(sender)
        {
            RepositoryId = repositoryId;
        }

        public string RepositoryId { get; private set; }
    }
}
