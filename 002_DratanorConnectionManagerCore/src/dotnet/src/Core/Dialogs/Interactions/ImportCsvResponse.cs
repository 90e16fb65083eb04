/*
 * Adds a nullable CsvFile from the external storage models to the inherited Result.
 */
#nullable enable

using Dratanor.ConnectionManager.ExternalStorage.Models;

namespace Dratanor.ConnectionManager.Core.Dialogs.Interactions
{
    public class ImportCsvResponse : DialogResultResponse
    {
        public CsvFile? CsvFile { get; set; }
    }
}
