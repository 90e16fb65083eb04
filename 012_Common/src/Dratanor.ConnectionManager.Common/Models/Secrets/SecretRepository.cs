/*
 * Abstract base for repository settings, with Type taken from the constructor. IsLocked and
 * IsUnlocking are JsonIgnore, so they are runtime state only. Any new instance, including one
 * built by deserialization, begins locked because IsLocked's initializer sets true.
 */
using Dratanor.ConnectionManager.Common.Constants;
using Newtonsoft.Json;
namespace Dratanor.ConnectionManager.Common.Models
{
    public abstract class SecretRepository
    {
        public SecretRepository(SecretRepositoryType repositoryType)
        {
            Type = repositoryType;
        }

        public string Id { get; set; }
        public string Name { get; set; }
        public SecretRepositoryType Type { get; set; }
        public bool IsAutoload { get; set; }
        public string ParentId { get; set; }
        public bool CanBeRoot { get; set; }
        public bool IsTrialMode { get; set; }
        [JsonIgnore]
        public bool IsLocked { get; set; } = true;
        [JsonIgnore]
        public bool IsUnlocking { get; set; }
    }
}
