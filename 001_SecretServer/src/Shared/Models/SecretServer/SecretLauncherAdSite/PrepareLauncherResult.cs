/*
 * Describes the result of preparing a launcher: a success flag, an error message, and two boolean
 * choices, shouldDownload and shouldRedirect, next to fileDownload and redirectUrl. LauncherUrl
 * holds the parts of a launch address plus its identifiers. It reuses FileDownload for its own
 * launcherFileDownload, so one file shape serves both places.
 */
using Newtonsoft.Json;
using System;

namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    public partial class PrepareLauncherResult
    {
       
        public string errorMessage { get; set; }

        public FileDownload fileDownload { get; set; }

        public int launcherPopupTimeoutSeconds { get; set; }

        public LauncherUrl launcherUrl { get; set; }

        public string redirectUrl { get; set; }

        public bool shouldDownload { get; set; }

        public bool shouldRedirect { get; set; }

        public bool success { get; set; }
    }

    public class FileDownload
    {
        public string contentType { get; set; }

        public string description { get; set; }

        public string fileContents { get; set; }

        public string fileName { get; set; }
    }

    public class LauncherUrl
    {
        public int apiVersion { get; set; }

        public bool autoUpdateEnabled { get; set; }

        public string baseUrl { get; set; }

        public string encodedUrl { get; set; }

        public FileDownload launcherFileDownload { get; set; }

        /// <summary>
        /// These are plain Guid properties here, whereas LaunchedSecretRecord declares guid and
        /// sessionGuid as Guid?.
        /// </summary>
        public Guid requestGuid { get; set; }

        public int secretSessionId { get; set; }

        public Guid sessionGuid { get; set; }

        public string ssUrl { get; set; }

        public string type { get; set; }
    }
}
