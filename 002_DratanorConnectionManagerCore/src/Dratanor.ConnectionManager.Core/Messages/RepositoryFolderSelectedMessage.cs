/*
 * Declares an MvvmCross messenger message with a repository id, a folder id and two force flags,
 * every one optional. The ids default to null and both flags to false, so new
 * RepositoryFolderSelectedMessage(this) carries no ids and forces no update.
 */
using MvvmCross.Plugin.Messenger;

namespace Dratanor.ConnectionManager.Core.Messages
{
    public class RepositoryFolderSelectedMessage : MvxMessage
    {
        public RepositoryFolderSelectedMessage(object sender, string repositoryId = null, string folderId = null,
            bool forceFolderUpdate = false, bool forceRepositoryUpdate = false) : base(sender)
        {
            RepositoryId = repositoryId;
            FolderId = folderId;
            ForceFolderUpdate = forceFolderUpdate;
            ForceRepositoryUpdate = forceRepositoryUpdate;
        }

        public string RepositoryId { get; private set; }

        public string FolderId { get; private set; }

        public bool ForceFolderUpdate { get; private set; }

        public bool ForceRepositoryUpdate { get; private set; }
    }
}
