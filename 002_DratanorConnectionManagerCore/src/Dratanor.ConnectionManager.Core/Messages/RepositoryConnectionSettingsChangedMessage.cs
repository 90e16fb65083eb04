/*
 * Declares an MvvmCross messenger message carrying one repository id, read-only outside the
 * constructor.
 */
using MvvmCross.Plugin.Messenger;

namespace Dratanor.ConnectionManager.Core.Messages;

public class RepositoryConnectionSettingsChangedMessage : MvxMessage
{
    public RepositoryConnectionSettingsChangedMessage(object sender, string repositoryId) : base(sender)
    {
        RepositoryId = repositoryId;
    }

    public string RepositoryId { get; private set; }
}
