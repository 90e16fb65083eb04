/*
 * Bundles the state for one diff run: the master bitmap set through ApplyHandle, the format
 * conversion, and a thread-safe dictionary of cached regions keyed by string.
 */
using System.Collections.Concurrent;

namespace Zendedex.ImageDifference
{
    public class DiffContext
    {
        internal WriteableBitmapHandle Handle { get; set; }
        internal FormatConversion Formats { get; set; }
        internal ConcurrentDictionary<string, bool> CachedRegions { get; set; }

        private DiffContext()
        {
        }

        /// <summary>
        /// Handle stays null until this is called, because Create does not set it.
        /// </summary>
        public void ApplyHandle( WriteableBitmapHandle master )
        {
            Handle = master;
        }

        public static DiffContext Create( FormatConversion formats )
        {
            return new DiffContext
                   {
                           CachedRegions = new ConcurrentDictionary<string, bool>(),
                           Formats = formats
                   };
        }
    }
}
