/*
 * MvvmCross messenger message that carries only the id of a locked repository, fixed at
 * construction.
 */
using MvvmCross.Plugin.Messenger;

namespace Dratanor.ConnectionManager.SecretServer.Messages
{
    public class RepositoryLockedMessage : MvxMessage
    {
        public RepositoryLockedMessage(object sender, string repositoryId)
            : base(sender)
        {
            RepositoryId = repositoryId;
        }

        public string RepositoryId { get; private set; }
    }
}
