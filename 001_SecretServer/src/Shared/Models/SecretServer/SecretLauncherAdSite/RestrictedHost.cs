/*
 * Pairs a category with a value for one restricted host entry.
 */
using Newtonsoft.Json;

namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    public class RestrictedHost
    {
        public string category { get; set; }

        public string value { get; set; }
    }
}
