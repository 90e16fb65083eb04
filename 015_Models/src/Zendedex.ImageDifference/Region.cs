/*
 * Holds one rectangle of an image as a protobuf message, with its position, size, a changed flag,
 * PNG bytes and a cache key.
 */
using ProtoBuf;

namespace Zendedex.ImageDifference
{
    [ProtoContract]
    public class Region
    {
        /// <summary>
        /// Protobuf field numbers identify members on the wire, so keep them unchanged.
        /// </summary>
        [ProtoMember(1)]
        public int X { get; set; }
        [ProtoMember(2)]
        public int Y { get; set; }
        [ProtoMember(3)]
        public int Width { get; set; }
        [ProtoMember(4)]
        public int Height { get; set; }
        [ProtoMember(5)]
        public bool Changed { get; set; }
        [ProtoMember(6)]
        public byte[] PngData { get; set; }
        [ProtoMember(7)]
        public string CacheKey { get; set; }
    }
}
