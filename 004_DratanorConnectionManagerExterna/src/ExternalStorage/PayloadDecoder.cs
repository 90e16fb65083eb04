using System;
using System.IO;

namespace Mappings
{
    /// <summary>
    /// Reads the embedded string table in its plain form: a 3 byte mark and an inverted flags
    /// byte (0xFF: neither encrypted nor deflated), then the table itself.
    /// </summary>
    internal static class PayloadDecoder
    {
        internal static byte[] ReadPayloadOrFallback(long key, Stream stream)
        {
            var header = new byte[4];
            stream.ReadExactly(header, 0, header.Length);
            if ((~header[3] & 0xFF) != 0)
            {
                throw new NotSupportedException("Only the plain string table form is supported.");
            }

            using var table = new MemoryStream();
            stream.CopyTo(table);
            return table.ToArray();
        }
    }
}
