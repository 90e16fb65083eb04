/*
 * Result of a notification dialog, with one flag for each of its three buttons.
 */
namespace Dratanor.ConnectionManager.Core.Dialogs.Interactions;

public class NotificationResponse
{
    /// <summary>
    /// Lets a response be used as a bool: true only when the confirm button was selected; a null
    /// response throws.
    /// </summary>
    public static implicit operator bool(NotificationResponse value)
    {
        return value.ConfirmButtonSelected;
    }

    public bool CancelButtonSelected { get; set; }

    public bool ConfirmButtonSelected { get; set; }

    public bool AlternateButtonSelected { get; set; }
}
