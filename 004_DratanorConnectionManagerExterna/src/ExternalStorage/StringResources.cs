/*
 * Loads an embedded resource once into a byte array and returns the strings stored in it at given
 * byte offsets, each one prefixed by its byte length.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace Mappings
{
    internal class StringResources
    {
        internal static readonly byte[] EncodedData;

        /// <summary>
        /// The manifest resource name is stored Base64-encoded and decoded as UTF-8 before the
        /// lookup; the stream, which is null if no resource matches, goes to PayloadDecoder.
        /// </summary>
        static StringResources()
        {
            if (EncodedData == null)
            {
                var resourceName = "RGVsaW5lYS5Db25uZWN0aW9uTWFuYWdlci5FeHRlcm5hbFN0b3JhZ2Uk";
                var nameBytes = Convert.FromBase64String(resourceName);
                resourceName = Encoding.UTF8.GetString(nameBytes, 0, nameBytes.Length);
                Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
                EncodedData = PayloadDecoder.ReadPayloadOrFallback(97L, stream);
            }
        }

        /// <summary>
        /// The top bits of the first byte set the prefix width: 0xxxxxxx is a 7-bit length in one
        /// byte, 10xxxxxx a 14-bit length over two bytes, and 11xxxxxx a 30-bit length over four;
        /// for example, 0x81 0x04 gives (0x01 &lt;&lt; 8) | 0x04 = 260.
        /// </summary>
        internal static string ReadString(int offset)
        {
            var length = 0;

            if ((EncodedData[offset] & 0x80) == 0)
            {
                length = EncodedData[offset];
                offset += 1;
            }
            else if ((EncodedData[offset] & 0x40) == 0)
            {
                length = (EncodedData[offset] & 0x7F) << 8;
                length |= EncodedData[offset + 1];
                offset += 2;
            }
            else
            {
                length = (EncodedData[offset] & 0x3F) << 24;
                length |= EncodedData[offset + 1] << 16;
                length |= EncodedData[offset + 2] << 8;
                length |= EncodedData[offset + 3];
                offset += 4;
            }

            if (length < 1)
            {
                return string.Empty;
            }

            // The length counts bytes of UTF-16 little-endian text, so 260 bytes give 130
            // characters; interning returns one shared instance for equal strings.
            var value = Encoding.Unicode.GetString(EncodedData, offset, length);
            return string.Intern(value);
        }
    }
}
