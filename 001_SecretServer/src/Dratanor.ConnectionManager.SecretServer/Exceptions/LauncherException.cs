/*
 * Holds launcher error details that are set through properties rather than the constructor.
 */
using System;

namespace Dratanor.ConnectionManager.SecretServer.Exceptions
{
    public class LauncherException : Exception
    {
        public string Title { get; set; }
        /// <summary>
        /// Hides Exception.Message, so reads through an Exception-typed reference get the base text
        /// instead.
        /// </summary>
        public new string Message { get; set; }
        public string Details { get; set; }
        public string Link { get; set; }
        public string LinkText { get; set; }

        public LauncherException()
        {
        }
    }
}
