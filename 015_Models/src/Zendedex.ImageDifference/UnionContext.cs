using System.Windows;

namespace Zendedex.ImageDifference
{
    public class UnionContext
    {
        internal WriteableBitmapHandle Handle { get; set; }
        internal FormatConversion Formats { get; set; }

        /// <summary>
        /// the private constructor leaves Create as the only way in; Create never sets Handle, so
        /// it stays null until internal code assigns it.
        /// </summary>
        UnionContext() { }
        
        /// <summary>
        /// the create method for the union context builder
        /// </summary>
        /// <param name="formats">the format conversion to use</param>
        /// <returns>the constructed union context</returns>
        public static UnionContext Create(FormatConversion formats)
        {
            return new UnionContext
            {
                Formats = formats
            };
        }
    }
}
