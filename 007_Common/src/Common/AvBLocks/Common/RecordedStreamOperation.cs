/*
 * Describes one recorded stream call as a protobuf-net contract. Offset holds either the seek
 * offset or the new length, and Data holds the written bytes.
 */
using ProtoBuf;
using System.IO;

namespace Zendedex.Video.AVBlocks.Common
{
    [ProtoContract]
    public class RecordedStreamOperation
    {
        [ProtoMember(1)]
        public StreamOpType Type { get; set; }

        [ProtoMember(2)]
        public SeekOrigin? SeekOrigin { get; set; }

        [ProtoMember(3)]
        public long Offset { get; set; }

        [ProtoMember(4)]
        public byte[] Data { get; set; }
    }
}
