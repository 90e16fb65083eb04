/*
 * Response envelope: a Model carrying the version, plus exceptions, message texts, errors, a
 * success flag and severity.
 */
using System.Collections.Generic;

namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    class VersionResponse
    {
        public VersionResponse()
        {
        }

        public Model model { get; set; }

        public List<object> exceptions { get; set; }

        /// <summary>
        /// Typed as object, so a value of any shape can be held.
        /// </summary>
        public object messageText { get; set; }

        public object friendlyMessageText { get; set; }

        public bool success { get; set; }

        public string severity { get; set; }

        public List<object> errors { get; set; }
    }
}
