/*
 * Describes one launcher entry, the item type of LaunchersResponse.records. It gives the
 * launcher's id, name and application, marks custom launchers along with their process name and
 * parameters, and holds host restriction flags, a list of host strings and a nested PromptedField.
 */
using System.Collections.Generic;

namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    class LauncherRecord
    {
        public int launcherId { get; set; }

        public string launcherName { get; set; }

        public string application { get; set; }

        public bool isCustom { get; set; }

        public int customLauncherId { get; set; }

        public string customLauncherProcessName { get; set; }

        public string customParameters { get; set; }

        public bool restrictedHost { get; set; }

        public bool whiteList { get; set; }

        public bool approvedList { get; set; }

        public List<string> restrictedHosts { get; set; }

        public PromptedField promptedField { get; set; }
    }
}
