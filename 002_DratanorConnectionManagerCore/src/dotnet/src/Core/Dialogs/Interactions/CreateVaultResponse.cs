/*
 * Adds a VaultType, URL and name to the inherited Result; Type holds default(VaultType) when never
 * assigned.
 */
#nullable enable

using Dratanor.ConnectionManager.Common.Models.Security;

namespace Dratanor.ConnectionManager.Core.Dialogs.Interactions
{
    public class CreateVaultResponse : DialogResultResponse
    {
        public VaultType Type { get; set; }
        public string? Url { get; set; }
        public string? Name { get; set; }
    }
}
