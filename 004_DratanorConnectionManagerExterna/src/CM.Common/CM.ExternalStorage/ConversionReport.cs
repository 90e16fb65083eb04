/*
 * Holds a conversion result: the raw rows plus per-row maps of valid entities, errors and applied
 * defaults, added to ExternalContent's entities and failure count.
 */
using Dratanor.ConnectionManager.ExternalStorage;

namespace Mappings
{
    internal class ConversionReport : ExternalContent, IConversionReport
    {
        public List<string[]> Rows { get; set; }

        /// <summary>
        /// Key is the row number, and the value is that entity's index in Entities.
        /// </summary>
        public Dictionary<int, int> ValidRows
        {
            get; set;
        }

        public Dictionary<int, List<string>> InvalidRows
        {
            get; set;
        }
        public Dictionary<int, List<string>> DefaultsApplied
        {
            get; set;
        }
    }
}
