/*
 * Declares an MvvmCross messenger message carrying a repository id, a folder id and a list of
 * repository entities. The list reference passed in is stored as is, so the publisher and every
 * subscriber share one list object.
 */
using System.Collections.Generic;
using Dratanor.ConnectionManager.Common.Models;
using MvvmCross.Plugin.Messenger;

namespace Dratanor.ConnectionManager.Core.Messages
{
    public class ImportCompletedMessage : MvxMessage
    {
        public ImportCompletedMessage(object sender, string repositoryId , string folderId ,List<SecretRepositoryEntity> result) : base(sender)
        {
            RepositoryId = repositoryId;
            FolderId = folderId;
            ImportResult = result;
        }

        public string RepositoryId { get; private set; }

        public string FolderId { get; private set; }

        public List<SecretRepositoryEntity> ImportResult { get; private set; }
    }
}
