/*
 * Declares an MvvmCross messenger message carrying a repository id and a folder id, both set only
 * by the constructor.
 */
using MvvmCross.Plugin.Messenger;

namespace Dratanor.ConnectionManager.Core.Messages;

public class NavigateToFolderMessage : MvxMessage
{
    public NavigateToFolderMessage(object sender, string repositoryId, string folderId) : base(sender)
    {
        RepositoryId = repositoryId;
        FolderId = folderId;
    }

    public string RepositoryId { get; private set; }

    public string FolderId { get; private set; }
}
