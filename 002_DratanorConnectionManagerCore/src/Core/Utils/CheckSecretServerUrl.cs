/*
 * Compares and screens URLs against a configured server base address. IsSercretServerWebAppUrl and
 * UriEqual both match scheme and authority without regard to case, then compare path segments
 * after stripping slashes and dropping empty ones. IsSercretServerWebAppUrl also requires one
 * extra segment after the base that appears in a fixed list, while UriEqual requires the segment
 * lists to match exactly. IsValidUrl is a separate syntax check on a single string.
 */
using System;
using System.Text.RegularExpressions;
using System.Linq;

namespace Dratanor.ConnectionManager.Core.Utils
{
    public static class CheckSecretServerUrl
    {
        /// <summary>
        /// These values are matched against the first path segment after the base, not against the
        /// URI scheme.
        /// </summary>
        private static readonly string[] _supportedProtocolList = new[] {"https", "http", "ci"};

        /// <summary>
        /// Check if urlToCheck has same base as baseUrl and then check if the next section is the SS web app section with list of know values.
        /// if both pass, then this is a Secert Server web app specific URI.
        /// </summary>
        public static bool IsSercretServerWebAppUrl(string urlToCheck, string secretServerBaseUrl)
        {
            if (string.IsNullOrEmpty(urlToCheck))
            {
                throw new ArgumentException("URL to check is null or empty.");
            }
            if (string.IsNullOrEmpty(secretServerBaseUrl))
            {
                throw new ArgumentException("Secret Server URL is null or empty.");
            }
            // Trimming the trailing slash keeps it from counting in the length shortcut below.
            secretServerBaseUrl = secretServerBaseUrl.TrimEnd('/');
            if (urlToCheck.Length < secretServerBaseUrl.Length)
            {
                return false;
            }
            // Both constructors throw UriFormatException for strings that are not absolute URIs.
            var uriToBeChecked = new Uri(urlToCheck);
            var sercretUri = new Uri(secretServerBaseUrl);
            if (!sercretUri.Scheme.Equals(uriToBeChecked.Scheme, StringComparison.InvariantCultureIgnoreCase)
                || !sercretUri.Authority.Equals(uriToBeChecked.Authority, StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }
            string[] urlToBeCheckedSegments = uriToBeChecked.Segments
                .Select((segment) => segment.TrimEnd('/'))
                .Where((segment) => !string.IsNullOrEmpty(segment))
                .ToArray();
            string[] secretServerBaseUrlSegments = sercretUri.Segments
                .Select((segment) => segment.TrimEnd('/'))
                .Where((segment) => !string.IsNullOrEmpty(segment))
                .ToArray();
            // Requiring strictly more segments than the base keeps index i in range after the
            // loop.
            if (urlToBeCheckedSegments.Length <= secretServerBaseUrlSegments.Length)
            {
                return false;
            }
            int i = 0;
            for (; i < secretServerBaseUrlSegments.Count(); i++)
            {
                if (!urlToBeCheckedSegments[i].Equals(secretServerBaseUrlSegments[i], StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }
            }
            // After the loop, i equals the base segment count, so it points at the first segment
            // past the base.
            var webAppSection = urlToBeCheckedSegments[i];
            return _supportedProtocolList.Any((protocol) => protocol.Equals(webAppSection, StringComparison.InvariantCultureIgnoreCase));
        }

        public static bool IsValidUrl(string url)
        {
            // Rejects Windows drive paths such as C:\dir, which Uri.TryCreate would otherwise
            // accept as file URIs.
            if (Regex.IsMatch(url, @"^[a-zA-Z]:\\"))
            {
                return false;
            }

            Uri uriResult;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uriResult))
            {
                return false;
            }

            if (url.Contains("[] /\\\""))
            {
                return false;
            }

            // AbsolutePath is in escaped form and '%' is not in the allowed set, so any
            // percent-encoded path character fails here.
            if (Regex.IsMatch(uriResult.AbsolutePath, @"[^a-zA-Z0-9\-_.~!$&'()*+,;=:@/ ]"))
            {
                return false;
            }

            return true;
        }

        public static bool UriEqual(Uri baseUri, Uri uri)
        {
            if (!baseUri.Scheme.Equals(uri.Scheme, StringComparison.InvariantCultureIgnoreCase)
                || !baseUri.Authority.Equals(uri.Authority, StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }
            string[] baseUriSegments = baseUri.Segments
                .Select((segment) => segment.TrimEnd('/'))
                .Where((segment) => !string.IsNullOrEmpty(segment))
                .ToArray();
            string[] uriSegments = uri.Segments
                .Select((segment) => segment.TrimEnd('/'))
                .Where((segment) => !string.IsNullOrEmpty(segment))
                .ToArray();
            return baseUriSegments.SequenceEqual(uriSegments, StringComparer.InvariantCultureIgnoreCase);
        }
    }
}
