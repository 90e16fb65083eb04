using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Authentication;
using Dratanor.ConnectionManager.Common.Constants;

namespace Dratanor.ConnectionManager.SecretServer
{
    /// <summary>
    /// Utility methods for working with Secret Server instances.
    /// </summary>
    public static class Utills
    {
        /// <summary>
        /// Gets the host portion of a Secret Server computer name.
        /// </summary>
        /// <param name="value">The full computer name optionally including a port suffix.</param>
        /// <returns>The host portion of the supplied value.</returns>
        public static string GetHostFromComputerName(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            if (!value.Contains(":"))
                return value;

            // Everything from the first colon on is dropped, so "srv:8443" gives "srv".
            return value.Split(':')[0];
        }

        /// <summary>
        /// Gets the port portion of a Secret Server computer name.
        /// </summary>
        /// <param name="value">The full computer name optionally including a port suffix.</param>
        /// <returns>The port portion of the supplied value, or <c>null</c> when no port is present.</returns>
        public static string GetPortFromComputerName(string value)
        {
            if (string.IsNullOrEmpty(value))
                return null;
            if (!value.Contains(":"))
                return null;

            // Only the text between the first colon and any second colon is returned, so
            // "srv:8443" gives "8443".
            return value.Split(':')[1];
        }

        /// <summary>
        /// Attempts to read a numeric port from a Secret Server computer name.
        /// </summary>
        /// <param name="value">The full computer name optionally including a port suffix.</param>
        /// <param name="port">When a port is present, contains the port text.</param>
        /// <returns><c>true</c> when a port is present and is numeric; otherwise, <c>false</c>.</returns>
        public static bool TryGetValidPortFromComputerName(string value, out string port)
        {
            port = null;
            if (string.IsNullOrEmpty(value))
                return false;

            if (!value.Contains(":"))
                return false;

            // The port text stays set even when false is returned, so "srv:abc" leaves "abc" in
            // port.
            port = value.Split(':')[1];

            // Numeric means parsable as an int, so "8443" passes and "abc" does not.
            return int.TryParse(port, out _);
        }

        /// <summary>
        /// Maps a Secret Server secret type id to a connection secret type.
        /// </summary>
        /// <param name="application">The launcher application name, used as the first selector.</param>
        /// <param name="typeId">The Secret Server secret type id.</param>
        /// <returns>The normalized connection <see cref="SecretType"/> value.</returns>
        public static SecretType ToSecretType(this string application, int typeId)
        {
            // The application name takes precedence over typeId, which is consulted only when the
            // name is null or unmatched. Matching ignores case, so "PuTTY" maps to Ssh.
            switch (application?.ToLowerInvariant())
            {
                case "mstsc":
                case "launcher-rdp-a":
                case "launcher-rdp-b":
                    return SecretType.Rdp;
                case "putty":
                    return SecretType.Ssh;
                case "launcher-app-a":
                case "launcher-app-b":
                    return SecretType.ExternalApplication;
                case "launcher-web":
                    return SecretType.Web;
            }

            //Check type id
            switch (typeId)
            {
                case 1:
                    return SecretType.Rdp;
                case 2:
                    return SecretType.Ssh;
                case 3:
                    return SecretType.Web;
                default:
                    return SecretType.Other;
            }
        }

        /// <summary>
        /// Converts a string dictionary into an instance of the requested class.
        /// </summary>
        /// <typeparam name="T">The target object type. Must have a parameterless constructor.</typeparam>
        /// <param name="dict">Case-insensitively matched values keyed by property name.</param>
        /// <returns>A new instance of <typeparamref name="T"/> populated from <paramref name="dict"/>.</returns>
        /// <remarks>
        /// Nullable value types are unwrapped before <see cref="Convert.ChangeType(object,System.Type)"/> is invoked.
        /// </remarks>
        public static T ToObject<T>(this IDictionary<string, string> dict) where T : new()
        {
            var obj = new T();
            var properties = obj.GetType().GetProperties();

            foreach (var property in properties)
            {
                // Keys match property names ignoring case. When several keys differ only by case,
                // the first one enumerated is used.
                if (dict.Any(x => x.Key.Equals(property.Name, StringComparison.InvariantCultureIgnoreCase)))
                {
                    var value = dict.First(x => x.Key.Equals(property.Name, StringComparison.InvariantCultureIgnoreCase));

                    Type t = obj.GetType().GetProperty(property.Name).PropertyType;

                    // Unwrap nullable types so Convert.ChangeType can run
                    Type targetType = Nullable.GetUnderlyingType(t) ?? t;

                    // Convert.ChangeType parses with the current culture and throws when the text
                    // cannot be converted to the target type.
                    object safeValue = Convert.ChangeType(value.Value, targetType);
                    obj.GetType().GetProperty(property.Name).SetValue(obj, safeValue, null);
                }
            }

            return obj;
        }

        /// <summary>
        /// Determines whether an <see cref="HttpRequestException"/> indicates an SSL or TLS failure and returns a user-friendly description.
        /// </summary>
        /// <param name="exception">The HTTP request exception to inspect.</param>
        /// <param name="message">When this method returns <c>true</c>, contains a friendly SSL error message; otherwise, <c>null</c>.</param>
        /// <returns><c>true</c> when the exception represents an SSL or trust failure; otherwise, <c>false</c>.</returns>
        public static bool DetectSSLException(this HttpRequestException exception, out string message)
        {
            var sslExceptionDetected = false;

            // A null inner exception, or any other type, matches neither case and yields false.
            switch (exception.InnerException)
            {
                case WebException webException:
                    // Both the "SSL" text and a TrustFailure status are required.
                    sslExceptionDetected = webException.Message.Contains("SSL") && webException.Status == WebExceptionStatus.TrustFailure;
                    break;
                case AuthenticationException _:
                    // Detection depends on an exact match of the nested exception's message text.
                    sslExceptionDetected = exception.InnerException.InnerException?.Message == "The remote certificate is invalid according to the validation procedure.";
                    break;
            }

            message = sslExceptionDetected ? "SSL/TLS Exception" : null;
            return sslExceptionDetected;
        }
    }
}
