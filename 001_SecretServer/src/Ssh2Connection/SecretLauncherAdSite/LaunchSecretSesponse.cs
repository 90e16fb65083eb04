/*
 * Wraps the result of launching a secret. LaunchSecretSesponse holds a success flag, a severity,
 * message fields and error lists around a LaunchedSecretRecord model. That record gives the parts
 * of the launch address, the launcher type by name and by id, and an API version. Both Guid
 * properties are nullable, so an absent value reads as null.
 */
using System;
using System.Collections.Generic;

namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    class LaunchedSecretRecord
    {
        public string ssUrl { get; set; }

        public Guid? guid { get; set; }

        public string baseUrl { get; set; }

        public string encodedUrl { get; set; }

        public Guid? sessionGuid { get; set; }

        public string launcherType { get; set; }

        public int launcherTypeId { get; set; }

        public int apiVersion { get; set; }
    }
    class LaunchSecretSesponse
    {

        public LaunchedSecretRecord model { get; set; }

        public List<object> exceptions { get; set; }

        public object messageText { get; set; }

        public object friendlyMessageText { get; set; }

        public bool success { get; set; }

        public string severity { get; set; }

        public List<object> errors { get; set; }
    }
}
