/*
 * Loads a byte table once, in the static constructor, from an embedded manifest resource. The
 * resource's name is stored as Base64 text, and its stream is passed through PayloadDecoder.
 * ReadString returns a length-prefixed UTF-16 string from that table at a given byte offset. Other
 * classes use it for their exception messages.
 */
using System;
using System.Reflection;

namespace LocalStorageServices
{
    internal class StringResources
    {
        internal static readonly byte[] stringTable;

        static StringResources()
        {
            if (stringTable == null)
            {
                string resourceName =
                    "RGVsaW5lYS5Db25uZWN0aW9uTWFuYWdlci5Mb2NhbFN0b3JhZ2Uk";
                byte[] nameBytes = Convert.FromBase64String(resourceName);
                resourceName =
                    System.Text.Encoding.UTF8.GetString(nameBytes, 0,
                        nameBytes.Length);
                System.IO.Stream resourceStream =
                    System.Reflection.Assembly.GetExecutingAssembly()
                        .GetManifestResourceStream(resourceName);
                stringTable = PayloadDecoder.DecodeResource(97, resourceStream);
            }
        }

        /// <summary>
        /// The prefix's top bits pick its size: 0 gives one byte (0–127), 10 gives two bytes with
        /// 14 bits, and 11 gives four bytes with 30 bits, all big-endian. The length counts bytes,
        /// not characters; e.g. 0x81 0x04 gives 260 bytes, which is 130 UTF-16 characters.
        /// </summary>
        internal static string ReadString(int offset)
        {
            int length = 0;

            // Read the length
            if ((stringTable[offset] & 0x80) == 0x00)
            {
                // small string (<128)
                length = stringTable[offset];
                offset += 1;
            }
            else if ((stringTable[offset] & 0x40) == 0x00)
            {
                // medium string
                length =
                    (stringTable[offset] & ~0x80) << 8;
                length |= stringTable[offset + 1];
                offset += 2;
            }
            else
            {
                // large string
                length =
                    (stringTable[offset] & ~0xC0) << 24;
                length |= stringTable[offset + 1] << 16;
                length |= stringTable[offset + 2] << 8;
                length |= stringTable[offset + 3];
                offset += 4;
            }

            // A zero length returns the empty string without decoding.
            if (length <= 0)
            {
                return string.Empty;
            }

            string value = System.Text.Encoding.Unicode.GetString(
                stringTable, offset, length);
            // Interning makes repeated reads at one offset return the same string instance.
            return string.Intern(value);
        }
    }
}
