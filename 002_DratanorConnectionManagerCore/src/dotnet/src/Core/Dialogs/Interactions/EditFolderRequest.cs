/*
 * Adds a list of SecretFolder items and a single SecretFolder to RepositoryEntityRequest; either
 * may be null, and the list is not created by default.
 */
#nullable enable

using System.Collections.Generic;
using Dratanor.ConnectionManager.Common.Models;

namespace Dratanor.ConnectionManager.Core.Dialogs.Interactions
{
    public class EditFolderRequest : RepositoryEntityRequest
    {
        public List<SecretFolder>? Folders { get; set; }
        public SecretFolder? Folder { get; set; }
    }
}
