namespace Dratanor.ConnectionManager.Common.Interfaces
{
    /// <summary>
    /// The user's answer to the web browser error dialog.
    /// </summary>
    public class WebBrowserErrorResult
    {
        public bool DoNotShowAgain { get; set; }

        public bool Continue { get; set; }
    }
}
