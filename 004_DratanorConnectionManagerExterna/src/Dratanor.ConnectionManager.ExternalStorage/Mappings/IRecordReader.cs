/*
 * Declares a reader that loads text, then yields records one by one.
 */
using System.IO;

namespace Mappings
{
    internal interface IRecordReader<TRecord> where TRecord : class
    {
        void Load(TextReader reader);

        bool TryGetNext(out TRecord record);
    }
}
