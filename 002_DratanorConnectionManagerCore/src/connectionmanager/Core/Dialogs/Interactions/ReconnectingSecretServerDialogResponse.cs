/*
 * Dialog result whose flag says whether a new connection is needed.
 */
namespace Dratanor.ConnectionManager.Core.Dialogs.Interactions;

public class ReconnectingSecretServerDialogResponse : DialogResultResponse
{
    public bool NeedToCreateNewConnection { get; set; }
}
