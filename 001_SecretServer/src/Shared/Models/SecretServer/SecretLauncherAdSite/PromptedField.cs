/*
 * Describes a launcher field that can be prompted for, with its ids, name and default rules. The
 * integer bounds are typed object, so a value of any type may arrive in them.
 */
using Newtonsoft.Json;

namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    public class PromptedField
    {

        public int launcherTypeFieldId { get; set; }

        public int launcherTypeId { get; set; }

        public string name { get; set; }

        public bool allowDefault { get; set; }

        public string defaultType { get; set; }

        public object defaultTypeIntMin { get; set; }

        public object defaultTypeIntMax { get; set; }

        public bool promptableField { get; set; }
    }
}
