/*
 * Request payload whose Screenshot property is typed as object, so readers must cast it.
 */
namespace Dratanor.ConnectionManager.Core.Interactions;

public class TakeScreenshotRequest
{
    public object Screenshot { get; set; }
}
