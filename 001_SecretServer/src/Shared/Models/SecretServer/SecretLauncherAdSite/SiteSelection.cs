/*
 * Describes one selectable site by id and name, with an active flag.
 */
using Newtonsoft.Json;

namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    public class SiteSelection
    {

        public int siteId { get; set; }

        public string siteName { get; set; }

        public bool active { get; set; }
    }
}
