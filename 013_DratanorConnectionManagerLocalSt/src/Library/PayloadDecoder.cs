/*
 * Turns a stream that starts with a four-byte header into a byte array, optionally DES-decrypting
 * and then Deflate-decompressing the rest of the stream according to a flags byte. Callers use
 * DecodeResource, which tries ReadLocked and, if that throws, calls DecodeStream again without the
 * lock. Two static MemoryStreams, one for decrypted and one for decompressed data, are shared by
 * all calls and rewound to position 0 before each use; the lock in ReadLocked serializes that use.
 * If the header holds an all-zero DES key, the key comes from the executing assembly's public key
 * token.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Security.Cryptography;

namespace LocalStorageServices
{
    internal class PayloadDecoder
    {
        /// <summary>
        /// Guards the two shared static buffers for the length of a decode.
        /// </summary>
        private static readonly object syncRoot = new();
        /// <summary>
        /// The static constructor sets these to Int32.MaxValue and Int32.MinValue, and the capacity
        /// branches in DecodeStream test for exactly those values.
        /// </summary>
        private static readonly int decryptCapacity;
        private static readonly int decompressCapacity;
        private static readonly MemoryStream decryptBuffer = null;
        private static readonly MemoryStream decompressBuffer = null;

        /// <summary>
        /// Both buffers start with capacity 0 and grow as data is written to them.
        /// </summary>
        static PayloadDecoder()
        {
            decryptBuffer = null;
            decompressBuffer = null;
            decryptCapacity = Int32.MaxValue;
            decompressCapacity = Int32.MinValue;
            decryptBuffer = new MemoryStream(0);
            decompressBuffer = new MemoryStream(0);
        }

        /// <summary>
        /// Finds "PublicKeyToken=" in either casing in the assembly's display name and skips its 15
        /// characters. It returns null for a token starting with 'n' (the "null" token); otherwise
        /// it parses the next 16 hex digits into a long. Reversing the BitConverter bytes on a
        /// little-endian machine gives the digits' written order, e.g. "0123456789abcdef" yields
        /// 0x01, 0x23, … 0xef.
        /// </summary>
        private static byte[] GetPublicKeyToken(
            System.Reflection.Assembly assembly)
        {
            try
            {
                string fullName = assembly.FullName;
                int index = fullName.IndexOf("PublicKeyToken=");
                if (index < 0)
                {
                    index =
                        fullName.IndexOf("publickeytoken=");
                }

                if (index < 0)
                {
                    return null;
                }

                index += 15;
                if (fullName[index] == 'n'
                    || fullName[index] == 'N')
                {
                    return null;
                }

                string tokenText = fullName.Substring(
                    index, 16);
                long tokenValue = long.Parse(tokenText,
                    System.Globalization.NumberStyles.HexNumber);
                byte[] tokenBytes = System.BitConverter.GetBytes(tokenValue);
                System.Array.Reverse(tokenBytes);
                return tokenBytes;
            }
            catch { }

            return null;
        }

        /// <summary>
        /// The lock is held for the whole decode because DecodeStream writes into the shared static
        /// buffers.
        /// </summary>
        internal static byte[] ReadLocked(System.IO.Stream stream)
        {
            byte[] result;
            lock (syncRoot)
            {
                result = DecodeStream(97, stream);
            }

            return result;
        }

        /// <summary>
        /// Any exception from the locked attempt leads to a second, unlocked decode of the same
        /// stream object.
        /// </summary>
        internal static byte[] DecodeResource(long key,
            System.IO.Stream stream)
        {
            try
            {
                return ReadLocked(stream);
            }
            catch
            {
                return DecodeStream(97, stream);
            }
        }

        /// <summary>
        /// The source is cast with "as", so a caller must pass a Stream positioned at the header.
        /// </summary>
        internal static byte[] DecodeStream(long key,
            object source)
        {
            System.IO.Stream input = source as System.IO.Stream;
            System.IO.Stream current = input;
            System.IO.MemoryStream output = null;

            // skip 3 bytes
            for (int i = 1; i < 4; i++)
            {
                // These three skipped bytes and the flags byte form the header. The flags are
                // stored inverted, e.g. a stored 0xF5 inverts to low bits 0x0A, which sets both
                // 0x2 (DES) and 0x8 (Deflate).
                input.ReadByte();
            }

            // read flags
            ushort flags = (ushort)input.ReadByte();

            // invert the bits of flags
            flags = (ushort)~flags;

            // has DES encrypted
            if ((flags & (ushort)0x2) != (ushort)0x0)
            {
                // After the header, an encrypted stream holds an 8-byte IV, then an 8-byte key,
                // then ciphertext up to the end of the stream.
                var des = new System.Security.Cryptography.DESCryptoServiceProvider();

                // initialize the IV
                byte[] iv = new byte[8];
                int ivRead = input.Read(iv, 0, 8);
                des.IV = iv;

                // initialize the key
                byte[] desKey = new byte[8];
                int keyRead = input.Read(desKey, 0, 8);
                bool keyIsEmpty = true;
                foreach (byte keyByte in desKey)
                {
                    if (keyByte != 0)
                    {
                        keyIsEmpty = false;
                        break;
                    }
                }

                if (keyIsEmpty)
                {
                    desKey =
                        GetPublicKeyToken(
                            System.Reflection.Assembly.GetExecutingAssembly());
                }

                des.Key = desKey;

                // create the output stream
                if (decryptBuffer == null)
                {
                    if (decryptCapacity == Int32.MaxValue)
                    {
                        decryptBuffer.Capacity = (int)input.Length;
                    }
                    else
                    {
                        decryptBuffer.Capacity = decryptCapacity;
                    }
                }

                // Rewinding lets each call reuse the shared buffer from its start.
                decryptBuffer.Position = 0;

                // decrypt the data
                {
                    System.Security.Cryptography.ICryptoTransform decryptor = des.CreateDecryptor();
                    int inputBlockSize = decryptor.InputBlockSize;
                    int outputBlockSize = decryptor.OutputBlockSize;
                    byte[] outputBlock = new byte[decryptor.OutputBlockSize];
                    byte[] inputBlock = new byte[decryptor.InputBlockSize];
                    // Full blocks are transformed only while bytes remain past them, so the last
                    // block always reaches TransformFinalBlock, which strips the padding. Example:
                    // header plus IV and key end at 20 and the length is 44, so blocks at 20 and
                    // 28 are looped and 36–44 is final.
                    int position = (int)input.Position;
                    while (position + inputBlockSize <
                           input.Length)
                    {
                        input.Read(inputBlock, 0, inputBlockSize);
                        int written =
                            decryptor.TransformBlock(inputBlock, 0, inputBlockSize,
                                outputBlock, 0);
                        decryptBuffer.Write(outputBlock, 0, written);
                        position += inputBlockSize;
                    }

                    input.Read(inputBlock, 0, (int)input.Length - position);
                    byte[] finalBlock =
                        decryptor.TransformFinalBlock(inputBlock, 0,
                            (int)input.Length - position);
                    decryptBuffer.Write(finalBlock, 0, finalBlock.Length);

                    // Decrypted data, rewound, becomes the input for the decompression step;
                    // without encryption, that step reads the original stream just past the
                    // header.
                    current = decryptBuffer;
                    current.Position = 0;
                    output = decryptBuffer;
                }
            }

            // has compression
            if ((flags & (ushort)0x8) != (ushort)0x0)
            {
                // create the output stream
                if (decompressBuffer == null)
                {
                    if (decompressCapacity == Int32.MinValue)
                    {
                        decompressBuffer.Capacity = (int)current.Length * 2;
                    }
                    else
                    {
                        decompressBuffer.Capacity = decompressCapacity;
                    }
                }

                decompressBuffer.Position = 0;

                // decompress the data
                System.IO.Compression.DeflateStream deflateStream = new System.IO.Compression.DeflateStream(
                    current, System.IO.Compression.CompressionMode.Decompress);
                // Decompression reads 1000-byte chunks, and the loop ends after the first read
                // that returns fewer bytes than that.
                int bufferSize = 1000;
                byte[] buffer =
                    new byte[bufferSize];
                int bytesRead;
                do
                {
                    bytesRead =
                        deflateStream.Read(buffer, 0,
                            bufferSize);
                    if (bytesRead > 0)
                    {
                        decompressBuffer.Write(buffer, 0, bytesRead);
                    }
                } while (bytesRead >= bufferSize);

                // The last stage that ran supplies the result, which ToArray copies out of the
                // shared buffer.
                output = decompressBuffer;
            }

            if (output != null)
            {
                return output.ToArray();
            }

            // With neither flag set, the bytes after the header are returned unchanged.
            var remaining = new byte[input.Length - input.Position];
            int remainingRead =
                input.Read(remaining, 0, remaining.Length);

            return remaining;
        }
    }
}
