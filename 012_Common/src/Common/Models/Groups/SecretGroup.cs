/*
 * Enum of secret group kinds; SshGroup is its sole member.
 */
namespace Dratanor.ConnectionManager.Common.Models.Groups
{
    public enum SecretGroupType
    {
        SshGroup
    }
}
