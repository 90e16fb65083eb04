/*
 * Groups a URL, a connection name and a VaultType; Type holds default(VaultType) until a caller
 * assigns it.
 */
#nullable enable

using Dratanor.ConnectionManager.Common.Models.Security;

namespace Dratanor.ConnectionManager.Core.Dialogs.Interactions
{
    public class CreateSecretServerRequest
    {
        public string? Url { get; set; }

        public string? ConnectionName { get; set; }

        public VaultType Type { get; set; }
    }
}
