/*
 * Extends RepositoryEntityRequest with a target path and a SecretFolder; both are nullable and
 * unset by default.
 */
#nullable enable

using Dratanor.ConnectionManager.Common.Models;

namespace Dratanor.ConnectionManager.Core.Dialogs.Interactions
{
    public class CreateFolderRequest : RepositoryEntityRequest
    {
        public string? TargetPath { get; set; }
        public SecretFolder? Folder { get; set; }
    }
}
