/*
 * Adds a conversion report to storage content: the parsed rows, plus row-indexed maps of valid
 * rows, errors and applied defaults.
 */
using System.Collections.Generic;

namespace Dratanor.ConnectionManager.ExternalStorage.Models
{
    class ContentWithReport : ExternalStorageContent, IConversionReport
    {
        public List<string[]> Rows { get; set; }
        public Dictionary<int, int> ValidRows { get; set; }
        public Dictionary<int, List<string>> InvalidRows { get; set; }
        public Dictionary<int, List<string>> DefaultsApplied { get; set; }
    }
}
