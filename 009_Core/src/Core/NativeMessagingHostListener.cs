/*
 * Speaks the length-prefixed framing of browser native messaging: each message is a 4-byte length
 * followed by that many UTF-8 bytes. NamedPipesServer calls SendMessage to write to standard
 * output, and Main's loop blocks in ReadMessage on standard input. Errors are logged, and
 * ReadMessage then returns null, which Main treats as the end.
 */
using System;
using System.Text;

namespace Dratanor.ConnectionManager.WebPasswords.Core
{
    public class NativeMessagingHostListener
    {
        private ILog log;
     
        /// <summary>
        /// The extension id is only logged.
        /// </summary>
        public NativeMessagingHostListener(ILog log, string extensionId)
        {
            this.log = log;

            log.Info("NMH started for extension " + extensionId);
        }

      
        public void SendMessage(object data)
        {
            // Convert.ToString(null) gives an empty string, so null or empty data is sent as "{}".
            if (string.IsNullOrEmpty(Convert.ToString(data)))
            {
                data = "{}";
            }

            try
            {
                log.Debug("NMH SendMessage started");

                var bytes = Encoding.UTF8.GetBytes(data.ToString());
                var stdout = Console.OpenStandardOutput();

                // Writes the length low byte first: 300 bytes becomes 2C 01 00 00.
                stdout.WriteByte((byte)((bytes.Length >> 0) & 0xFF));
                stdout.WriteByte((byte)((bytes.Length >> 8) & 0xFF));
                stdout.WriteByte((byte)((bytes.Length >> 16) & 0xFF));
                stdout.WriteByte((byte)((bytes.Length >> 24) & 0xFF));
                stdout.Write(bytes, 0, bytes.Length);
                stdout.Flush();

                log.Debug("NMH SendMessage finished");
            }
            catch (Exception ex)
            {
                log.Error("NMH SendMessage error ", ex);
            }
        }

        public string ReadMessage()
        {
            try
            {
                log.Debug("NMH ReadMessage started");

                var stdin = Console.OpenStandardInput();

                var tmpBytes = new byte[4];
                stdin.Read(tmpBytes, 0, 4);
                // Four bytes read from a closed input stay zero, so the length is 0.
                var length = BitConverter.ToInt32(tmpBytes, 0);

                var rawBytes = new byte[length];
                var totalRead = 0;
                // Read may return fewer bytes than requested, so the loop keeps reading. It stops
                // early at end of stream and returns only the bytes received.
                while (totalRead < length)
                {
                    var read = stdin.Read(rawBytes, totalRead, length - totalRead);
                    if (read <= 0)
                    {
                        break;
                    }
                    totalRead += read;
                }

                log.Debug("NMH ReadMessage started");

                // A zero length yields an empty string, which Main takes as the signal to quit.
                return Encoding.UTF8.GetString(rawBytes, 0, totalRead);
            }
            catch (Exception ex)
            {
                log.Error("NMH ReadMessage error ", ex);
                return null;
            }
        }

      
    }
}
