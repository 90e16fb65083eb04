/*
 * Request payload carrying the path of the file to import from.
 */
namespace Dratanor.ConnectionManager.Core.Interactions;

public class ImportEntityItemRequest
{
    public string FilePath { get; set; }
}
