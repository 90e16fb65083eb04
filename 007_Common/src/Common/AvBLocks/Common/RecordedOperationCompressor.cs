/*
 * Merges two recorded operations into one only when both are writes.
 */
namespace Zendedex.Video.AVBlocks.Common
{
    public class RecordedOperationCompressor
    {
        public bool TryCompress(RecordedStreamOperation a, RecordedStreamOperation b, out RecordedStreamOperation result)
        {
            result = null;
            if (a.Type != b.Type || a.Type != StreamOpType.Write)
            {
                return false;
            }

            // If a holds 3 bytes and b holds 2, the result is one 5-byte write with a's bytes
            // first, then b's.
            var data = new byte[a.Data.Length + b.Data.Length];

            System.Buffer.BlockCopy(a.Data, 0, data, 0, a.Data.Length);
            System.Buffer.BlockCopy(b.Data, 0, data, a.Data.Length, b.Data.Length);

            result = new RecordedStreamOperation { Type = StreamOpType.Write, Data = data };

            return true;
        }
    }
}
