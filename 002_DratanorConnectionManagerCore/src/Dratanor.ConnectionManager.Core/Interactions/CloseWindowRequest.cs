/*
 * Request payload with one flag marking whether the main window is meant.
 */
namespace Dratanor.ConnectionManager.Core.Interactions;

public class CloseWindowRequest
{
    public bool IsMainWindow { get; set; }
}
