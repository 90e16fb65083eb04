/*
 * Parses the text of an .rdp file into a single RdpConnection. Open reads the whole reader, splits
 * it into lines and matches each line against a key:type:value pattern, filling fields for known
 * keys and ignoring the rest. Read then returns the connection built by the latest Open and always
 * reports success, so Open must run first or Read yields null.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Dratanor.ConnectionManager.ExternalStorage.Models.Rdp;

namespace Dratanor.ConnectionManager.ExternalStorage
{
    internal sealed class RdpFileParser: IConnectionsFileParser<RdpConnection>
    {
        public void Open(TextReader textReader)
        {
            connection = new RdpConnection();
            var text = textReader.ReadToEnd();

            // Splitting only on \n leaves a trailing \r on Windows-style lines, which the
            // pattern's \r? keeps out of the value; blank lines are dropped.
            var properties = text.Split(new [] { "\n" }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var property in properties)
            {
                // For the line full address:s:host:3389, the lazy groups give key "full address",
                // type "s" and value "host:3389", because only the first two colons split the
                // line. Lines starting with # fail the lookahead and are skipped.
                var pattern = @"^(?<key>(?!\#).*?):(?:.*?):(?<val>.*?)\r?$";

                var regOptions = RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace | RegexOptions.Multiline;

                var regex = new Regex(pattern, regOptions);
                if(regex.IsMatch(property))
                {
                    var match = regex.Match(property);

                    var value = match.Groups["val"].Value;

                    switch(match.Groups["key"].Value)
                    {
                        case "full address":
                            connection.FullAddress = value;
                            break;
                        case "username":
                            connection.Username = value;
                            break;
                        case "password":
                            connection.Password = value;
                            break;
                        case "desktopwidth":
                            // A non-numeric width or height falls back to 0 instead of throwing.
                            connection.DesktopWidth = int.TryParse(value, out var width) ? width : 0;
                            break;
                        case "desktopheight":
                            connection.DesktopHeight = int.TryParse(value, out var height) ? height : 0;
                            break;
                        case "session bpp":
                            // Here and in the cases below, int.Parse throws on a non-numeric
                            // value, which ends Open with the connection only partly filled.
                            connection.SessionBPP = (RdpConnection.SessionBPPs)(int.Parse(value));
                            break;
                        case "redirectclipboard":
                            connection.RedirectClipboards = int.Parse(value);
                            break;
                        case "redirectdrives":
                            connection.RedirectDrives = int.Parse(value);
                            break;
                        case "redirectprinters":
                            connection.RedirectPrinters = int.Parse(value);
                            break;
                        case "redirectsmartcards":
                            connection.RedirectSmartCards = int.Parse(value);
                            break;
                        case "audiomode":
                            connection.AudioMode = (RdpConnection.AudioModes)(int.Parse(value));
                            break;
                        case "audiocapturemode":
                            connection.AudioCaptureMode = int.Parse(value);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the same instance on every call; it does not step through multiple connections.
        /// </summary>
        public bool Read(out RdpConnection connection)
        {
            connection = this.connection;

            return true;
        }

        /// <summary>
        /// Replaced by each Open call; null until the first one.
        /// </summary>
        private RdpConnection connection;
    }
}
