/*
 * Represents one page of launchers for a secret. It holds the filter, skip and take, totals and
 * page counters, the previous and next skip offsets with their flags, the list of LauncherRecord
 * entries, and success and severity. Every count is a non-nullable int, so an absent value reads
 * as 0.
 */
using System.Collections.Generic;

namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    class LaunchersResponse
    {
        public LaunchersFilter filter { get; set; }

        public int skip { get; set; }

        public int take { get; set; }

        public int total { get; set; }

        public int pageCount { get; set; }

        public int currentPage { get; set; }

        public int batchCount { get; set; }

        public int prevSkip { get; set; }

        public int nextSkip { get; set; }

        public bool hasPrev { get; set; }

        public bool hasNext { get; set; }

        public List<LauncherRecord> records { get; set; }

        public List<object> sortBy { get; set; }

        public bool success { get; set; }

        public string severity { get; set; }
    }
}
