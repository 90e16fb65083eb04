/*
 * Adds a nullable RdpFiles value from the external storage models to the inherited Result.
 */
#nullable enable

using Dratanor.ConnectionManager.ExternalStorage.Models;

namespace Dratanor.ConnectionManager.Core.Dialogs.Interactions
{
    public class ImportRdpResponse : DialogResultResponse
    {
        public RdpFiles? RdpFiles { get; set; }
    }
}
