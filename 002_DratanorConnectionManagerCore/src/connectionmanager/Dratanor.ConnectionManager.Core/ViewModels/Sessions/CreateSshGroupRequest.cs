/*
 * Carries an SSH secret group, settable after construction, for creating a group.
 */
using Dratanor.ConnectionManager.Common.Models.Groups;

namespace Dratanor.ConnectionManager.Core.ViewModels.Sessions
{
    public sealed class CreateSshGroupRequest
    {
        public SshSecretGroup Group { get; set; }
    }
}
