/*
 * Holds the launcher settings for a secret as plain properties. Compared with
 * SecretLauncherAdSiteOldResponse, it holds restrictedHosts as RestrictedHost pairs of category
 * and value instead of strings, and adds a popup timeout in seconds plus sshProxy and rdpProxy
 * flags. Non-nullable fields read as false or 0 when unset, while object fields may hold any value
 * or null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    class SecretLauncherAdSiteResponse
    {
   

        public string action { get; set; }

        public object url { get; set; }

        public object secretUrl { get; set; }

        public string promptName { get; set; }

        public object displayName { get; set; }

        public object imagePath { get; set; }

        public object clientClickAction { get; set; }

        public object showLauncher { get; set; }

        public object toolTip { get; set; }

        public bool restrictHost { get; set; }

        public int restrictHostType { get; set; }

        public List<RestrictedHost> restrictedHosts { get; set; }

        public object hasPromptForUser { get; set; }

        public List<SiteSelection> siteSelection { get; set; }

        public int defaultSiteId { get; set; }

        public object bookMarkletLink { get; set; }

        public bool useProtocolHandler { get; set; }

        public int launcherPopupTimeoutSeconds { get; set; }

        public bool sshProxy { get; set; }

        public bool rdpProxy { get; set; }
    }
}
