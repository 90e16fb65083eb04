/*
 * Declares an MvvmCross messenger message carrying one repository id, set only by the constructor.
 */
using MvvmCross.Plugin.Messenger;

namespace Dratanor.ConnectionManager.Core.Messages
{
    public class RepositoryUnlockingCanceledMessage : MvxMessage
    {
        public RepositoryUnlockingCanceledMessage(object sender, string repositoryId) : base(sender)
        {
            RepositoryId = repositoryId;
        }

        public string RepositoryId { get; private set; }
    }
}
