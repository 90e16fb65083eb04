/*
 * Preset notification request that fills the confirm and cancel button names with the OK and
 * Cancel titles.
 */
namespace Dratanor.ConnectionManager.Core.Dialogs.Interactions;

public class ConfirmationRequest : NotificationRequest
{
    #region Constructors

    /// <summary>
    /// No alternate button, icon or link is passed, so those keep the base defaults.
    /// </summary>
    public ConfirmationRequest(string title = null, string argument = null, string message = null, string info = null) :
        base(title, argument, message, info, DialogMessages.OkButtonTitle, DialogMessages.CancelButtonTitle)
    { }
    #endregion

}
