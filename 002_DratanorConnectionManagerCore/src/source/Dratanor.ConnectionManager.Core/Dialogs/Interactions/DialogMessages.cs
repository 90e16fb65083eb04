namespace Dratanor.ConnectionManager.Core.Dialogs.Interactions;

// The button text keys of ConfirmationRequest (written from its caller), named as NotificationRequest's "ok_button".
public static class DialogMessages
{
    public const string OkButtonTitle = "ok_button";
    public const string CancelButtonTitle = "cancel_button";
}
