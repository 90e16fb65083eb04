/*
 * Carries no data; only its type distinguishes this request from others.
 */
namespace Dratanor.ConnectionManager.Core.Interactions;

public class UpdateCommandsRequest
{
}
