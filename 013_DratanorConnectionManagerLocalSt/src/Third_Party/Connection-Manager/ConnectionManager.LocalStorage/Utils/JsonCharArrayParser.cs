using System;
using System.Text.Json;

namespace Dratanor.ConnectionManager.LocalStorage.Utils
{
    /// <summary>
    /// Parses JSON and extracts a single string property into a char array.
    /// </summary>
    internal static class JsonCharArrayParser
    {
        /// <summary>
        /// Scans UTF-8 JSON for a property with the given name and returns its string value
        /// as a char array, or null when the property is missing or not a string.
        /// </summary>
        public static char[] ExtractStringProperty(byte[] jsonBytes, string propertyName)
        {
            // Malformed JSON makes Read throw JsonException, and nothing here catches it.
            var reader = new Utf8JsonReader(jsonBytes);

            while (reader.Read())
            {
                // The reader walks every token, so the first property with this name at any
                // nesting depth wins. The name is compared after unescaping.
                if (reader.TokenType == JsonTokenType.PropertyName && reader.ValueTextEquals(propertyName))
                {
                    if (!reader.Read() || reader.TokenType != JsonTokenType.String)
                        return null;

                    // The raw byte length is an upper bound on the decoded char count, because
                    // UTF-8 and escapes never take fewer bytes than chars. For example, "café" is
                    // 5 bytes but copies as 4 chars, which forces the trim below.
                    var result = new char[reader.ValueSpan.Length];
                    int charCount = reader.CopyString(result);
                    if (charCount < result.Length)
                    {
                        char[] exactResult = new char[charCount];
                        Array.Copy(result, exactResult, charCount);
                        // The oversized buffer is wiped so only the trimmed copy holds the value.
                        // Returning a char array lets the caller clear it after use, which a
                        // string does not allow.
                        Array.Clear(result, 0, result.Length);
                        return exactResult;
                    }
                    return result;
                }
            }

            return null;
        }
    }
}
