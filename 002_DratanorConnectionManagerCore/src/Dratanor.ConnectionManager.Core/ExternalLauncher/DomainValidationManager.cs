/*
 * Decides whether a URL may be opened by checking its host against the allowed domains in the app
 * settings, and logs a warning on every rejection.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using A;
using Dratanor.ConnectionManager.Common.Interfaces;
using Microsoft.Extensions.Logging;

namespace Dratanor.ConnectionManager.Core.ExternalLauncher;

internal class DomainValidationManager(IAppSettings appSettings, ILogger<DomainValidationManager> logger) : IDomainValidationManager
{
    public Task<bool> CheckIsDomainAllowed(string url)
    {
        var flag = false;

        // A null, empty, relative or unparsable URL skips the list entirely and resolves to false.
        if (!string.IsNullOrEmpty(url) && Uri.TryCreate(url, UriKind.Absolute, out var uri))
        {
            var allowedDomains = appSettings.AllowedDomains;
            // An unset or empty list admits any host; otherwise the host must match an entry
            // ignoring case, so "Example.COM" passes for "example.com".
            flag = allowedDomains == null || allowedDomains.Count == 0 || allowedDomains.Contains(uri.Host, StringComparer.OrdinalIgnoreCase);

            if (!flag)
            {
                logger.LogWarning(c864de68df4cd3df2fa0aff28d28d2616.c2307e5884d02ae647a8821099679054b(7651), uri.Host, string.Join(c864de68df4cd3df2fa0aff28d28d2616.c2307e5884d02ae647a8821099679054b(5682), allowedDomains));
            }
        }
        else
        {
            logger.LogWarning(c864de68df4cd3df2fa0aff28d28d2616.c2307e5884d02ae647a8821099679054b(7768), url);
        }

        return Task.FromResult(flag);
    }
}
