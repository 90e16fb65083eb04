/*
 * Holds a single nullable EntityName string, unset by default.
 */
#nullable enable

namespace Dratanor.ConnectionManager.Core.Dialogs.Interactions
{
    public class ExportEntityRequest
    {
        public string? EntityName { get; set; }
    }
}
