/*
 * Request payload holding the identifier string of the repository to select.
 */
namespace Dratanor.ConnectionManager.Core.Interactions;

public class SelectRepositoryItemRequest
{
    public string RepositoryId { get; set; }
}
