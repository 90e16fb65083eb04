/*
 * Holds static checks for host names and password rules. The static constructor builds the port
 * regex and the host regexes once, filling placeholders in templates with the full expressions.
 * IsValidHostName removes an optional ":port" suffix and then tries the host expressions. The
 * password helpers turn a SecureString into plain text through NetworkCredential and test one rule
 * each: not blank, length, an upper-case letter, a lower-case letter, a digit, a special symbol,
 * and matching a confirmation.
 */
namespace Dratanor.ConnectionManager.Core.Validation
{
    using Common.Constants;
    using Rules;
    using System;
    using System.Net;
    using System.Security;
    using System.Text.RegularExpressions;

    public static class RegexValidations
    {
        /// <summary>
        /// Accepts one to five digits; PortRegExpression is compiled from this string in the static
        /// constructor, so assigning a new string afterwards does not change that regex.
        /// </summary>
        public static string PortExpression = "^\\d{1,5}$";

        /// <summary>
        /// Row sizes 2, 3 and 1 match the row lengths of the templates in the static constructor,
        /// which fills every slot.
        /// </summary>
        public static Regex[][] HostExpressions = new[] { new Regex[2], new Regex[3], new Regex[1] };

        /// <summary>
        /// Accepts 1 to 99, with an optional leading zero on single digits: "7" and "07" pass,
        /// while "0", "00" and "100" fail.
        /// </summary>
        public static string PinCodeExpression = @"^((0?[1-9])|([1-9][0-9]))$";

        public static Regex PortRegExpression;

        static RegexValidations()
        {
            var nameExpression = @"^([a-z0-9]+(-[a-z0-9]+)*\.)+[a-z]{2,}$";

            var numberExpression = @"^([0-9a-f]{1,4}(:[0-9a-f]{1,4}){7}|[0-9a-f]{1,4}(:[0-9a-f]{1,4}){0,6}::[0-9a-f]{1,4}(:[0-9a-f]{1,4}){0,6})$";

            var hexHostNameExpression = @"^((([a-zA-Z0-9]|[a-zA-Z0-9][a-zA-Z0-9\-]*[a-zA-Z0-9])\.)*([A-Za-z0-9]|[A-Za-z0-9][A-Za-z0-9\-]*[A-Za-z0-9]))$";

            // Matches any four-digit string from 0000 to 9999, or a value from 65500 to 65535.
            var intervalExpression = "(000[0-9]|00[1-9][0-9]|0[1-9][0-9]{2}|[1-9][0-9]{3}|655[0-2][0-9]|6553[0-5])";

            // Row i of these templates becomes row i of HostExpressions, with each placeholder
            // such as ":name:" replaced by the expression of the same name.
            var portExpressions = new[]
                                    {
                                        new [] { @"^(:interval:|0)$", ":name:" },
                                        new [] { @"^:interval:$", ":number:", ":hexhost:" },
                                        new [] { @"^(0)$" }
                                    };

            PortRegExpression = new Regex(PortExpression, RegexOptions.IgnoreCase | RegexOptions.Compiled);

            for (var i = 0; i < 3; i++)
            {
                for (int j = 0, end = portExpressions[i].Length; j < end; j++)
                {
                    // Every regex gets IgnoreCase, so "DB-01.LOCAL" matches the lower-case name
                    // expression just as "db-01.local" does.
                    HostExpressions[i][j] = new Regex(portExpressions[i][j]
                        .Replace(":interval:", intervalExpression)
                        .Replace(":name:", nameExpression)
                        .Replace(":number:", numberExpression)
                        .Replace(":hexhost:", hexHostNameExpression), RegexOptions.IgnoreCase | RegexOptions.Compiled);
                }
            }
        }

        public static bool IsValidHostName(string hostName)
        {
            // Null and strings of 256 or more characters fail before any regex runs.
            if (hostName == null || hostName.Length >= 256)
            {
                return false;
            }

            // a computer name may end in ":port" (one colon; an IPv6 address has several)
            var separator = hostName.LastIndexOf(':');
            // For "db-01.local:3389" the only colon is at index 11, "3389" passes the port check
            // and "db-01.local" is tested. An IPv6 address such as "fe80::1" has several colons,
            // so it is tested whole.
            if (separator > 0 && hostName.IndexOf(':') == separator)
            {
                if (!PortRegExpression.IsMatch(hostName.Substring(separator + 1)))
                {
                    return false;
                }

                hostName = hostName.Substring(0, separator);
            }

            for (var i = 0; i < 3; i++)
            {
                // [i][0] is the port expression of the group; a host name is valid when one of the group's host expressions matches
                for (int end = HostExpressions[i].Length, k = 1; k < end; k++)
                {
                    // The host expressions are anchored with ^ and $, so any match means the whole
                    // string matched.
                    if (HostExpressions[i][k].Matches(hostName).Count > 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public static bool IsPasswordNotEmpty(SecureString password)
        {
            // A password made only of whitespace counts as empty.
            if (string.IsNullOrWhiteSpace(new NetworkCredential(string.Empty, password).Password))
            {
                return false;
            }

            return true;
        }

        public static bool IsPasswordLengthSatisfy(SecureString password)
        {
            // A null password fails; a password of exactly 8 characters, such as "abcdefgh",
            // passes.
            if ((password != null) && (password.Length >= 8))
            {
                return true;
            }

            return false;
        }

        public static bool IsPasswordUpperCaseSatisfy(SecureString password)
        {
            // Only ASCII A to Z counts, so an accented capital letter does not meet this rule.
            Regex expression = new Regex(@"[A-Z]+");

            if (expression.Matches(new NetworkCredential(string.Empty, password).Password).Count == 0)
            {
                return false;
            }

            return true;
        }

        public static bool IsPasswordLowerCaseSatisfy(SecureString password)
        {
            Regex expression = new Regex(@"[a-z]+");

            if (expression.Matches(new NetworkCredential(string.Empty, password).Password).Count == 0)
            {
                return false;
            }

            return true;
        }

        public static bool IsPasswordNumberSatisfy(SecureString password)
        {
            Regex expression = new Regex(@"[0-9]+");

            if (expression.Matches(new NetworkCredential(string.Empty, password).Password).Count == 0)
            {
                return false;
            }

            return true;
        }

        public static bool IsPasswordSpecialSymbolSatisfy(SecureString password)
        {
            // Only these seven symbols count; "!" or "-" alone does not meet the rule.
            Regex expression = new Regex(@"[@#~$%*&]+");

            if (expression.Matches(new NetworkCredential(string.Empty, password).Password).Count != 0)
            {
                return true;
            }

            return false;
        }

        public static bool IsPasswordConfirmPassword(LocalStoragePassword localStor, SecureString confirmPass)
        {
            // A null or empty confirmation fails before any conversion; otherwise the plain texts
            // are compared ordinally, so the comparison is case-sensitive.
            if ((confirmPass != null) && (confirmPass.Length > 0) && new NetworkCredential(string.Empty, confirmPass).Password.Equals(new NetworkCredential(string.Empty, localStor.Password).Password))
            {
                return true;
            }

            return false;
        }
    }
}
