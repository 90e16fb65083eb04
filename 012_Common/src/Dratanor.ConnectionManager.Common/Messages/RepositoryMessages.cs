using MvvmCross.Plugin.Messenger;

namespace Dratanor.ConnectionManager.Common.Messages
{
    public class RepositoryCreatedMessage : MvxMessage
    {
        public RepositoryCreatedMessage(object sender, string repositoryId) : base(sender)
        {
            RepositoryId = repositoryId;
        }

        public string RepositoryId { get; }
    }

    public class RepositoryDeletedMessage : MvxMessage
    {
        public RepositoryDeletedMessage(object sender, string repositoryId) : base(sender)
        {
            RepositoryId = repositoryId;
        }

        public string RepositoryId { get; }
    }

    public class LocalStorageUnloadedMessage : MvxMessage
    {
        public LocalStorageUnloadedMessage(object sender) : base(sender)
        {
        }
    }

    public class ExplorerFolderRefreshedMessage : MvxMessage
    {
        public ExplorerFolderRefreshedMessage(object sender, string repositoryId, string folderId = null) : base(sender)
        {
            RepositoryId = repositoryId;
            FolderId = folderId;
        }

        public string RepositoryId { get; }

        public string FolderId { get; }
    }
}
