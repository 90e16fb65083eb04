using System;

namespace Dratanor.ConnectionManager.Common.Exceptions
{
    /// <summary>
    /// An error shown to the user with a title, details and a link (the WPF session views throw it; SessionViewModelBase.ProcessViewException shows it).
    /// </summary>
    public class DetailedException : ConnectionManagerException
    {
        public string Title { get; set; }

        public new string Message { get; set; }

        public string Details { get; set; }

        public string Link { get; set; }

        public string LinkText { get; set; }
    }
}
