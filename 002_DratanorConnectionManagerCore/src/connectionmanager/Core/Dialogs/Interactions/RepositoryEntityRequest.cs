/*
 * Base for entity dialog requests: a parent folder and a flag for differing parent folders.
 */
using Dratanor.ConnectionManager.Common.Models;

namespace Dratanor.ConnectionManager.Core.Dialogs.Interactions;

public class RepositoryEntityRequest
{
    public bool DifferentParentFolders { get; set; }

    public SecretFolder ParentFolder { get; set; }
}
