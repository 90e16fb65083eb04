/*
 * Adds an IsExportPassword flag, false by default, and a nullable Path to the inherited Result.
 */
#nullable enable

namespace Dratanor.ConnectionManager.Core.Dialogs.Interactions
{
    public class ExportEntityResponse : DialogResultResponse
    {
        public bool IsExportPassword { get; set; }

        public string? Path { get; set; }
    }
}
