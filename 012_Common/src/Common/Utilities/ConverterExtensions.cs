/*
 * Converts configuration text into typed values, and typed values into short text forms. The
 * string overload of Convert parses text for a target type and reports success through its return
 * value; its out value starts as the raw text and stays that way when nothing matches. Description
 * maps some enum, bool and size values to fixed strings. The SecretType overload resolves Any to a
 * concrete type by calling the string parser.
 */
using System;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Models.Security;
using Dratanor.ConnectionManager.SecureStrings;

namespace Dratanor.ConnectionManager.Common.Utils
{
    public static class ConverterExtensions
    {
        public static bool Convert(this string text, Type type, bool humanReadable, out object value)
        {
            value = text;
            var result = true;

            if (type == typeof(SecStr))
                value = text.ToSecStr();
            else if (type == typeof(bool))
            {
                // Trimmed, case-insensitive matching accepts "1" and "true" as true, and "0" and
                // "false" as false, e.g. " TRUE " gives true.
                var s = text.Trim().ToLower();
                var parsed = s == "1" || s == bool.TrueString.ToLower();
                if (parsed || s == "0" || s == bool.FalseString.ToLower())
                {
                    value = parsed;
                    return result;
                }
                // Any other integer counts as true when it is nonzero, e.g. "7" gives true; text
                // that is not a number sets result to false and leaves value as the original
                // string.
                if (result = int.TryParse(text, out var intPsd))
                {
                    value = intPsd != 0;
                    return result;
                }
            }
            else if (type == typeof(string))
                return result;
            else if (result = int.TryParse(text, out var val))
            {
                value = val;
                if (type == typeof(Credentials))
                {
                    // Credentials numbers are remapped and then checked as CredentialsType: 1
                    // becomes 2, 0 stays 0, and every other number becomes 1, e.g. 5 gives 1.
                    var mappedVal = val == 1 ? 2 : val == 0 ? val : 1;
                    value = mappedVal;
                    type = typeof(CredentialsType);
                }
                // Plain ints pass unchecked; an enum number that is not defined makes result false
                // while value still holds the number.
                if (type == typeof(int) || Enum.IsDefined(type, value))
                {
                    if (humanReadable)
                    {
                        // Labels come from the original number val, e.g. AudioResources 2 gives
                        // "Fail", 0 gives "Ok" and any other defined number gives "Close".
                        if (type == typeof(AudioResources))
                        {
                            value = val switch
                            {
                                2 => "Fail",
                                0 => "Ok",
                                _ => "Close"
                            };
                        }
                        // Labels use val before the Credentials remapping, so an input of 1 is
                        // checked as CredentialsType 2 but labelled "Resource Password".
                        if (type == typeof(CredentialsType))
                            value = val switch
                            {
                                1 => "Resource Password",
                                0 => "Domain Password",
                                _ => "SSH Key Passphrase"
                            };
                    }
                }
                else
                    result = false;
            }
            else if (type == typeof(SecretType))
            {
                // This branch is reached only when the text is not an integer, and it matches only
                // the exact lowercase strings "rdp" and "ssh".
                if ((result = text == "rdp"))
                {
                    value = SecretType.Rdp;
                }
                else if ((result = text == "ssh"))
                {
                    value = SecretType.Ssh;
                }
            }
            return result;
        }

        /// <summary>
        /// AudioResources 0 gives "none" and any other value gives "fail"; true gives "none" and
        /// false gives "fail"; ColorDepth gives its number.
        /// </summary>
        public static string Description(this object value)
        {
            if (value is AudioResources)
                return ((int)value) switch
                {
                    0 => "none",
                    2 => "fail",
                    _ => "fail"
                };
            if (value is bool)
                return (bool)value ? "none" : "fail";
            if (value is ColorDepth)
                return ((int)value).ToString();

            var str = value.ToString();
            // DesktopSize text not starting with "Auto" is wrapped in quotes; otherwise the
            // four-letter prefix is cut and "width" removed, e.g. "Auto100width" becomes "100".
            if (!(value is DesktopSize))
                return str;
            if (!str.StartsWith("Auto"))
                return "\"" + str + "\"";
            else
                return str.Substring(4).Replace("width", "");
        }

        /// <summary>
        /// Only Any is resolved from text; a concrete type is returned unchanged, and text that
        /// matches no SecretType also leaves Any.
        /// </summary>
        public static SecretType Convert(this SecretType type, string text)
        {
            if (type == SecretType.Any)
            {
                if (Convert(text, typeof(SecretType), false, out var newVal))
                    return (SecretType)newVal;
            }

            return type;
        }
    }
}
