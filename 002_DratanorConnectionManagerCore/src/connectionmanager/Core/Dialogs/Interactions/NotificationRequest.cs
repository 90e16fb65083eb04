/*
 * Holds everything a notification dialog is given to show: title, message, extra info, an
 * argument, an icon, an optional link and up to three button names. The constructor copies each
 * argument into a public settable property, so callers can still change any field after building
 * the request.
 */
using Dratanor.ConnectionManager.Common.Constants;

namespace Dratanor.ConnectionManager.Core.Dialogs.Interactions;

public class NotificationRequest
{
    /// <summary>
    /// Only the confirm button name has a non-null default; the cancel and alternate names default
    /// to null and the icon to None.
    /// </summary>
    public NotificationRequest(
        string title = null,
        string argument = null,
        string message = null,
        string info = null,
        string confirmButtonName = "ok_button",
        string cancelButtonName = null,
        string alternateButtonName = null,
        NotifyDialogIcon icon = NotifyDialogIcon.None,
        string link = null,
        string linkText = null)
    {
        Info = info;
        Title = title;
        Icon = icon;
        Message = message;
        Link = link;
        LinkText = linkText;
        Argument = argument;
        CancelButtonName = cancelButtonName;
        ConfirmButtonName = confirmButtonName;
        AlternateButtonName = alternateButtonName;
    }

    public NotifyDialogIcon Icon { get; set; }

    /// <summary>
    /// Tag and AnotherArgument are not constructor parameters, so they stay null until a caller
    /// sets them.
    /// </summary>
    public string Tag { get; set; }

    public string Info { get; set; }

    public string Link { get; set; }

    public string LinkText { get; set; }

    public string Title { get; set; }

    public string Message { get; set; }

    public string Argument { get; set; }

    public string AnotherArgument { get; set; }

    public string CancelButtonName { get; set; }

    public string ConfirmButtonName { get; set; }

    public string AlternateButtonName { get; set; }

}
