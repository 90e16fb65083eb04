/*
 * Dialog result holding the chosen files as a list of strings.
 */
namespace Dratanor.ConnectionManager.Core.Dialogs.Interactions;

public class SelectFileResponse : DialogResultResponse
{
    public List<string> Files { get; set; }
}
