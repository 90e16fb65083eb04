using System;

namespace Dratanor.ConnectionManager.Common.Models
{
    /// <summary>
    /// The ProtocolHandlerLauncherSecret model
    /// </summary>
    public class ProtocolHandlerLauncherSecret : SecretServerSecret
    {
        /// <summary>
        /// A public field rather than a property, unlike the rest of this class, so code that
        /// reflects over properties only will not see it. Defaults to false when not set.
        /// </summary>
        public bool BypassHttpsErrors;
        /// <summary>
        /// Initializes a new instance of the <see cref="ProtocolHandlerLauncherSecret"/> class.
        /// </summary>
        public ProtocolHandlerLauncherSecret()
        {
        }

        /// <summary>
        /// Gets or sets the instance URL.
        /// </summary>
        /// <value>
        /// The instance URL.
        /// </value>
        public string Url { get; set; }

        /// <summary>
        /// Gets or sets the secret identifier.
        /// </summary>
        /// <value>
        /// The secret identifier.
        /// </value>
        public string Guid { get; set; }

        /// <summary>
        /// Gets or sets the session GUID.
        /// </summary>
        /// <value>
        /// The session GUID.
        /// </value>
        public string SessionGuid { get; set; }

        /// <summary>
        /// Gets or sets the type of the launcher.
        /// </summary>
        /// <value>
        /// The type of the launcher.
        /// </value>
        public string LauncherType { get; set; }

        /// <summary>
        /// Gets or sets the API version.
        /// </summary>
        /// <value>
        /// The API version.
        /// </value>
        public string ApiVersion { get; set; }
    }
}
