using Dratanor.ConnectionManager.Common.Models.Groups;
using System.Collections.Generic;
using System.Threading;

namespace Dratanor.ConnectionManager.Common.Models
{
    /// <summary>
    /// Context for bulk launching of secrets
    /// </summary>
    public sealed class BulkOpenContext
    {
        public BulkOpenContext()
        { }

        /// <summary>
        /// Starts empty so launchers can be added without a null check. The setter can still
        /// replace it, including with null.
        /// </summary>
        public Dictionary<string, SecretLauncher> DefaultLaunchers { get; set; } = new Dictionary<string, SecretLauncher>();
        
        /// <summary>
        /// The group source for this context
        /// </summary>
        public SecretGroup Group { get; set; }

        /// <summary>
        /// The cancellation token used for canceling operations
        /// </summary>
        public CancellationToken? CancellationToken { get; set; }

        /// <summary>
        /// The total number of web secrets
        /// </summary>
        public int WebSecretsCount { get; set; }

        /// <summary>
        /// Shared unlock data for HasAccess bulk request
        /// </summary>
        public BulkUnlockData SharedUnlockData { get; set; }
    }
}
