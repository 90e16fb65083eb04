/*
 * A request with no members; its type alone identifies it.
 */
namespace Dratanor.ConnectionManager.Core.Interactions;

public class ResetNavigationCheckedButtonsRequest
{
}
