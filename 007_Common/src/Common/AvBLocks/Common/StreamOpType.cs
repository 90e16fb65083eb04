/*
 * Kinds of stream call that RecordedStream records and StreamReplayer replays.
 */
namespace Zendedex.Video.AVBlocks.Common
{
    public enum StreamOpType
    {
        Write,
        Seek,
        Flush,
        SetLength
    }
}
