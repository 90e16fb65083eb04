/*
 * Carries the outcome of a TLS check: whether it succeeded and whether HTTPS errors are to be
 * bypassed. Both flags stay writable.
 */
namespace Dratanor.ConnectionManager.Common.Models.Security
{
    public sealed class TlsValidationResult
    {
        public TlsValidationResult(bool isSuccess, bool bypassHttpsErrors)
        {
            IsSuccess = isSuccess;
            BypassHttpsErrors = bypassHttpsErrors;
        }

        public bool IsSuccess { get; set; }
        public bool BypassHttpsErrors { get; set; }
    }
}
