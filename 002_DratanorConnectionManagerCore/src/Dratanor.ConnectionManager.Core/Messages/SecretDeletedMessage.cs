/*
 * Declares an MvvmCross messenger message carrying a repository id and a secret id; the
 * constructor takes the repository id first.
 */
using MvvmCross.Plugin.Messenger;

namespace Dratanor.ConnectionManager.Core.Messages;

public class SecretDeletedMessage : MvxMessage
{
    public SecretDeletedMessage(object sender, string repositoryId, string secretId) : base(sender)
    {
        SecretId = secretId;
        RepositoryId = repositoryId;
    }

    public string RepositoryId { get; private set; }

    public string SecretId { get; private set; }
}
