namespace Dratanor.ConnectionManager.Common.Constants
{
    public enum NotifyDialogIcon
    {
        None,
        Information,
        Question,
        Warning,
        Error,
        Timer,
        RestrictedMode
    }

    public enum OsType
    {
        Windows,
        Mac
    }
}
