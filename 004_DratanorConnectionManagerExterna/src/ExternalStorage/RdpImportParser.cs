/*
 * Reads RDP-style settings text, one "key:type:value" entry per line, into a single connection
 * record. Load builds the record from recognised keys, and TryGetNext hands it out once and then
 * clears it. As a result, each Load yields at most one record.
 */
using System.Text.RegularExpressions;

namespace Mappings
{
    internal sealed class RdcManParser : IRecordReader<RdpConnectionRecord>
    {
        private RdpConnectionRecord _entry;

        public RdcManParser()
        {
        }

        /// <summary>
        /// Each call replaces any record still pending, so a record not taken through TryGetNext is
        /// lost.
        /// </summary>
        public void Load(TextReader data)
        {
            // The record is created before any line is read, so even input with no matching lines
            // yields one record with default fields.
            _entry = new RdpConnectionRecord();
            // Lines are split on CRLF only, and empty lines are dropped.
            var sections = data.ReadToEnd().Split(["\r\n"], StringSplitOptions.RemoveEmptyEntries);
            foreach (var line in sections)
            {
                // Group 1 is the key, group 2 is a one- or two-letter type tag and group 3 is the
                // value; "username:s:admin" gives key "username" and value "admin". IgnoreCase
                // affects only the type tag, because the switch below compares keys
                // case-sensitively.
                string pattern = @"^(.+):(i|s|d|[a-z]){1,2}:(.+)";
                RegexOptions options = RegexOptions.Multiline | RegexOptions.IgnorePatternWhitespace | RegexOptions.IgnoreCase;
                Regex newRegex = new Regex(pattern, options);

                if (newRegex.IsMatch(line))
                {
                    Match match = newRegex.Match(line);

                    string value = match.Groups[3].Value;

                    // Keys not listed in the switch are skipped without error.
                    switch (match.Groups[1].Value)
                    {
                        case "full address":
                            _entry.FullAddress = value;
                            break;
                        case "username":
                            _entry.Username = value;
                            break;
                        case "password 51":
                            _entry.Password = value;
                            break;
                        case "desktopwidth":
                            // A width or height that is not numeric falls back to 0 rather than
                            // failing.
                            _entry.DesktopWidth = int.TryParse(value, out var width) ? width : 0;
                            break;
                        case "desktopheight":
                            _entry.DesktopHeight = int.TryParse(value, out var height) ? height : 0;
                            break;
                        case "session bpp":
                            // Unlike width and height, these keys use int.Parse, which throws
                            // FormatException on non-numeric text and ends Load. The enum cast
                            // accepts any integer.
                            _entry.SessionBPP = (RdpConnectionRecord.BitsPerPixel)int.Parse(value);
                            break;
                        case "redirectclipboard":
                            _entry.RedirectClipboards = int.Parse(value);
                            break;
                        case "redirectdrives":
                            _entry.RedirectDrives = int.Parse(value);
                            break;
                        case "redirectprinters":
                            _entry.RedirectPrinters = int.Parse(value);
                            break;
                        case "redirectsmartcards":
                            _entry.RedirectSmartCards = int.Parse(value);
                            break;
                        case "audiomode":
                            _entry.AudioPlayback = (RdpConnectionRecord.AudioMode)int.Parse(value);
                            break;
                        case "audiocapturemode":
                            _entry.AudioCaptureMode = int.Parse(value);
                            break;
                    }
                }
            }
        }

        public bool TryGetNext(out RdpConnectionRecord entry)
        {
            // This is a one-shot handoff: the first call returns the loaded record and true, and
            // later calls return null and false until the next Load.
            entry = _entry;
            _entry = null;
            return entry != null;
        }
    }
}
