using System.Collections.Generic;

namespace Dratanor.ConnectionManager.Common.Models.Groups
{
    /// <summary>
    /// A group of secrets opened together (e.g. one SSH group tab).
    /// </summary>
    public abstract class SecretGroup
    {
        protected SecretGroup(SecretGroupType type)
        {
            Type = type;
        }

        public string Id { get; set; }

        public string Name { get; set; }

        public SecretGroupType Type { get; }
    }

    public class SshSecretGroup : SecretGroup
    {
        public SshSecretGroup() : base(SecretGroupType.SshGroup)
        {
        }

        public List<Secret> Secrets { get; set; } = new List<Secret>();
    }
}
