/*
 * Records a secret that was opened recently, with its original type, repository names and
 * connection time. GetStorageKey joins SecretRepositoryId and Id with no separator, so "r1" and
 * "23" give "r123".
 */
using Dratanor.ConnectionManager.Common.Constants;
using System;

namespace Dratanor.ConnectionManager.Common.Models
{
    public class RecentSecret : Secret
    {
        public RecentSecret() : base(SecretType.Recent)
        {

        }

        public DateTime ConnectedOn { get; set; }
        public SecretType RecentSecretType { get; set; }
        public string SecretRepositoryName { get; set; }
        public string SecretServerTempleteName { get; set; }
        public string SecretServerRepositoryName { get; set; }
        public bool IsHybridSecret { get; set; }

        public string GetStorageKey()
        {
            return SecretRepositoryId + Id;
        }
    }
}
