/*
 * Applies a list of recorded operations, in list order, to the real stream given at construction.
 * This turns the output of RecordedStream back into actual writes, seeks, length changes and
 * flushes.
 */
using System.Collections.Generic;
using System.IO;

namespace Zendedex.Video.AVBlocks.Common
{
    public class StreamReplayer
    {
        private readonly Stream _underlyingStream;

        public StreamReplayer(Stream underlyingStream)
        {
            _underlyingStream = underlyingStream;
        }

        public void Replay(List<RecordedStreamOperation> recordedStreamOperations)
        {
            // A null list replays nothing and raises no error.
            if (recordedStreamOperations == null)
            {
                return;
            }

            foreach (var recordedStreamOperation in recordedStreamOperations)
            {
                switch (recordedStreamOperation.Type)
                {
                    case StreamOpType.Flush:
                        _underlyingStream.Flush();
                        break;

                    case StreamOpType.Seek:
                        // Seek entries need SeekOrigin set; RecordedStream sets it on every seek
                        // it records.
                        _underlyingStream.Seek(recordedStreamOperation.Offset, recordedStreamOperation.SeekOrigin.Value);
                        break;

                    case StreamOpType.SetLength:
                        _underlyingStream.SetLength(recordedStreamOperation.Offset);
                        break;

                    case StreamOpType.Write:
                        // Each write entry is written whole, so a merged run of writes becomes a
                        // single call.
                        _underlyingStream.Write(recordedStreamOperation.Data, 0, recordedStreamOperation.Data.Length);
                        break;
                }
            }
        }
    }
}
