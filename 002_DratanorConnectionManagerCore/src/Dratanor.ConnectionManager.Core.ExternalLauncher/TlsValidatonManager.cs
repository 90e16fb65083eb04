/*
 * Checks whether a URL can be reached over TLS and decides, with the user's help where needed,
 * whether to go ahead when the server certificate has problems. Validate rejects empty, malformed
 * and non-https URLs, then runs a ServerCertificateInspector against the host. If inspection fails
 * with recorded SSL policy errors, it first looks for a stored bypass. Failing that,
 * GetCertificateErrorConfirmation builds a description of the problems and sorts them into
 * bypassable or fatal. Bypassable problems lead to a confirm dialog and an optional remember
 * dialog, which saves the decision through the bypass provider; fatal ones lead to an error
 * dialog. Each outcome is returned as a TlsValidationResult.
 */
using System;
using System.Collections.Generic;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Navigation;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Extensions;
using Dratanor.ConnectionManager.Common.Interfaces.Security;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.Extensions;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Common.Models.Security;
using Microsoft.Extensions.Logging;
using A;

namespace Dratanor.ConnectionManager.Core.ExternalLauncher
{
    public class TlsValidatonManager : ITlsValidatonManager
    {
        /// <summary>
        /// Dialog title shared by the confirm prompt and the fatal-error notice.
        /// </summary>
        private const string CertificateValidationTitle = "Certificate validation";

        private readonly IMvxNavigationService _navigationService;
        private readonly ILocalization _localization;
        private readonly ITlsValidationBypassProvider _tlsValidationBypassProvider;
        private readonly Common.Interfaces.IAppSettings _appSettings;
        private readonly ILogger<TlsValidatonManager> _log;
        /// <summary>
        /// Chain statuses that still allow the user to be offered a bypass. Any status outside this
        /// list, apart from UntrustedRoot on a self-signed certificate, makes the certificate
        /// errors fatal.
        /// </summary>
        private static readonly List<X509ChainStatusFlags> IgnorableDefaultChainStatusFlags = new ()
        {
            X509ChainStatusFlags.CtlNotSignatureValid,
            X509ChainStatusFlags.CtlNotTimeValid,
            X509ChainStatusFlags.CtlNotValidForUsage,
            X509ChainStatusFlags.NotTimeValid,
            X509ChainStatusFlags.NotValidForUsage,
            X509ChainStatusFlags.OfflineRevocation,
            X509ChainStatusFlags.RevocationStatusUnknown
        };

        /// <summary>
        /// Only stores the injected services; no work happens until Validate is called.
        /// </summary>
        public TlsValidatonManager(IMvxNavigationService navigationService, ILogger<TlsValidatonManager> log, ILocalization localization, ITlsValidationBypassProvider tlsValidationBypassProvider, Common.Interfaces.IAppSettings appSettings)
        {
            _navigationService = navigationService;
            _localization = localization;
            _tlsValidationBypassProvider = tlsValidationBypassProvider;
            _appSettings = appSettings;
            _log = log;
        }

        /// <summary>
        /// Returns (true, false) for a clean connection, (true, true) when certificate errors were
        /// bypassed or accepted, and (false, false) otherwise. Every rejection path also shows a
        /// dialog before returning, so the caller should not show its own.
        /// </summary>
        public async Task<TlsValidationResult> Validate(string url)
        {
            // Null and empty input are programming errors and throw, while malformed text is
            // reported to the user.
            if (string.IsNullOrEmpty(url))
            {
                throw new ArgumentNullException(nameof(url));
            }
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
            {
                _log.LogError("Invalid URL format");
                var errorNotification = new NotificationRequest(LocalizationKeys.ERROR_INVALIDURLFORMAT);
                await this._navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(errorNotification).ConfigureAwait(false);
                return new TlsValidationResult(false, false);
            }

            // fqdn is scheme plus host and port, used in log messages; fqdnWithPathValue adds the
            // path but not the query, and is what appears in dialogs and warnings.
            var fqdn = $"{uri.GetComponents(UriComponents.SchemeAndServer, UriFormat.Unescaped)}";
            const string fqdnWithPath = "{0}{1}";
            var fqdnWithPathValue = string.Format(fqdnWithPath, uri.GetComponents(UriComponents.SchemeAndServer, UriFormat.Unescaped), uri.GetComponents(UriComponents.Path, UriFormat.Unescaped));
            // Plain http and any other scheme are refused outright, before any network inspection.
            if (!String.Equals(uri.Scheme, "https", StringComparison.OrdinalIgnoreCase))
            {
                _log.LogWarning("Non-TLS connection detected. Vault URI: {fqdn}", new object[]{fqdnWithPathValue});

                var errorConnectionMessageForNonTlsSourceNotificationRequest = new NotificationRequest(LocalizationKeys.ERROR_CONNECTION_NONTLSSOURCE_INFO, fqdnWithPathValue);
                await this._navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(errorConnectionMessageForNonTlsSourceNotificationRequest, cancellationToken: CancellationToken.None).ConfigureAwait(false);
                return new TlsValidationResult(false, false);
            }
            // Revocation checking is requested unless the app setting turns CRL checking off.
            var reviewedCertificate = new ServerCertificateInspector(uri, !_appSettings.DisableCheckCertificateRevocationList);
            try
            {
                await reviewedCertificate.InspectAsync().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                _log.LogError(e, "Error while validate connection via Rebex");

                // Without recorded policy errors the failure is treated as a plain connection
                // error, which goes to the generic notice further down.
                if (reviewedCertificate.SslPolicyErrors != null)
                {
                    switch (reviewedCertificate.SslPolicyErrors)
                    {
                        // A recorded None despite the exception still counts as a clean TLS
                        // connection.
                        case SslPolicyErrors.None:
                            _log.LogInformation("TLS connection to {fqdn} established", fqdn);
                            return new TlsValidationResult(true, false);
                        default:
                            // A previously remembered bypass skips both the prompts and the
                            // problem analysis.
                            if (IsErrorBypassed(uri, reviewedCertificate))
                            {
                                _log.LogInformation("TLS certificates errors bypassed for {fqdn}", fqdn);
                                return new TlsValidationResult(true, true);
                            }
                            return await GetCertificateErrorConfirmation(uri, reviewedCertificate);
                    }
                }

                // Fallback for failures with no certificate information.
                _log.LogError("TLS connection could not be validated: {error}", e);
                var connectionErrorNotification = new NotificationRequest("Unable to establish a secure connection to the server.", fqdnWithPathValue);
                await this._navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(connectionErrorNotification).ConfigureAwait(false);
                return new TlsValidationResult(false, false);
            }

            _log.LogInformation("TLS connection to {fqdn} established", fqdn);
            return new TlsValidationResult(true, false);
        }

        /// <summary>
        /// Walks the policy flags in priority order: missing certificate, then name mismatch, then
        /// chain errors. Only the first flag present adds detail text, so a name mismatch that
        /// comes with chain errors is described only as a mismatch and cannot be bypassed.
        /// </summary>
        private async Task<TlsValidationResult> GetCertificateErrorConfirmation(Uri uri, ServerCertificateInspector reviewedCertificate)
        {
            var canBeBypassed = true;
            var message = new StringBuilder();
            // The plural heading is used only when the sole policy error is a chain error and
            // there are zero or several chain statuses; for example, two chain statuses give
            // "problems", while one status, or a name mismatch, gives "problem".
            if (reviewedCertificate.ChainStatuses.Length != 1 && reviewedCertificate.SslPolicyErrors.Value == SslPolicyErrors.RemoteCertificateChainErrors)
            {
                message.Append("The server certificate has the following problems:");
            }
            else
            {
                message.Append("The server certificate has the following problem:");
            }
            message.Append("\nThe identity of the server cannot be verified and the connection may not be secure.\n");

            if (reviewedCertificate.SslPolicyErrors.Value.HasFlag(SslPolicyErrors.RemoteCertificateNotAvailable))
            {
                // Missing certificates and name mismatches are never bypassable, whatever the
                // chain statuses say.
                canBeBypassed = false;
                message.Append("The server did not provide a certificate.");
            }
            else if (reviewedCertificate.SslPolicyErrors.Value.HasFlag(SslPolicyErrors.RemoteCertificateNameMismatch))
            {
                canBeBypassed = false;
                var host = uri.GetComponents(UriComponents.Host, UriFormat.Unescaped);
                message.Append("The certificate was issued for '");
                message.Append(reviewedCertificate.CertificateSubject);
                message.Append("' but the server name is '");
                message.Append(host);
                message.Append("'.");
            }
            else if (reviewedCertificate.SslPolicyErrors.Value.HasFlag(SslPolicyErrors.RemoteCertificateChainErrors))
            {
                // Each chain status becomes its own " - " line, separated by newlines and with no
                // trailing newline after the last one.
                if (reviewedCertificate.ChainStatuses.Length != 0)
                {
                    message.Append("\n");
                }
                for (var i = 0; i < reviewedCertificate.ChainStatuses.Length; i++)
                {
                    var chainStatus = reviewedCertificate.ChainStatuses[i];
                    // An untrusted root is tolerated only when the certificate is self-signed; for
                    // example, UntrustedRoot on a self-signed certificate plus NotTimeValid stays
                    // bypassable, but any status outside the ignorable list makes it fatal.
                    if (chainStatus.Status == X509ChainStatusFlags.UntrustedRoot)
                    {
                        if (!reviewedCertificate.IsSelfSigned)
                        {
                            canBeBypassed = false;
                        }
                    }
                    else if (!IgnorableDefaultChainStatusFlags.Contains(chainStatus.Status))
                    {
                        canBeBypassed = false;
                    }
                    message.Append(" - ");
                    message.Append(ChainStatusInformation(chainStatus, reviewedCertificate));
                    if (i < reviewedCertificate.ChainStatuses.Length - 1)
                    {
                        message.Append("\n");
                    }
                }
            }

            // The log gets the problem text before the question is appended, so the log holds only
            // the problems.
            if (canBeBypassed)
            {
                _log.LogWarning("{Errors}", new object[]{message});
                message.Append("\n\nDo you want to continue connecting to this server?");
                var confirmationMessage = message.ToString();
                var confirmation = new ConfirmationRequest(CertificateValidationTitle, confirmationMessage);
                var confirmationResponse = await this._navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(confirmation);
                // A decline ends validation with failure and nothing is remembered.
                if (!(bool)confirmationResponse)
                {
                    _log.LogError("Connection to the server with an untrusted certificate was declined by the user");
                    return new TlsValidationResult(false, false);
                }

                _log.LogInformation("Connection to the server with an untrusted certificate was accepted by the user");
                // The second prompt is shown only after acceptance; a "no" still lets this
                // connection go ahead but stores nothing, so the user is asked again next time.
                var rememberConfirmation = new ConfirmationRequest("Remember this decision for this server?");
                var rememberResponse = await this._navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(rememberConfirmation);
                if ((bool)rememberResponse)
                {
                    SaveBypassState(uri, reviewedCertificate);
                }

                _log.LogInformation("TLS certificates errors accepted by the user for {fqdn}", uri.GetComponents(UriComponents.SchemeAndServer, UriFormat.Unescaped));
                return new TlsValidationResult(true, true);
            }

            // Fatal problems get an information-only dialog with no option to continue.
            var errorMessage = message.ToString();
            _log.LogError("TLS certificate validation failed: {error}", errorMessage);
            var errorNotification = new NotificationRequest(CertificateValidationTitle, errorMessage);
            await this._navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(errorNotification).ConfigureAwait(false);
            return new TlsValidationResult(false, false);
        }

        /// <summary>
        /// Delegates the match to the provider, using the same uri, thumbprint and chain statuses
        /// that SaveBypassState stores.
        /// </summary>
        private bool IsErrorBypassed(Uri uri, ServerCertificateInspector certificate)
        {
            if (_tlsValidationBypassProvider.AreErrorsBypassed(uri, certificate.Thumbprint, certificate.ChainStatuses))
            {
                _log.LogInformation("TLS certificates errors bypassed for {fqdn}", uri);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Called only after the user has accepted and chosen to remember; it persists the key that
        /// IsErrorBypassed later looks up.
        /// </summary>
        private void SaveBypassState(Uri uri, ServerCertificateInspector certificate)
        {
            _tlsValidationBypassProvider.RememberBypassedErrors(uri, certificate.Thumbprint, certificate.ChainStatuses);
        }

        /// <summary>
        /// For a self-signed untrusted root, returns the TLSVALIDATION_SELFSIGNED_CERT constant as
        /// the line text. Every other status uses its own StatusInformation with leading and
        /// trailing CR/LF removed, so each entry stays on its single " - " line.
        /// </summary>
        private string ChainStatusInformation(X509ChainStatus chainStatus, ServerCertificateInspector certificate)
        {
            if (chainStatus.Status == X509ChainStatusFlags.UntrustedRoot)
            {
                if (certificate.IsSelfSigned)
                {
                    return LocalizationKeys.TLSVALIDATION_SELFSIGNED_CERT;
                }

                return chainStatus.StatusInformation.Trim(new char[] { '\n', '\r' });
            }

            return chainStatus.StatusInformation.Trim(new char[] { '\n', '\r' });
        }
    }
}
