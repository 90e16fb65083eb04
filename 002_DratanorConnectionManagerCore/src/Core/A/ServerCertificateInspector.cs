/*
 * Makes one HTTPS GET to a server's base address in order to capture what the TLS handshake
 * reports about its certificate. InspectAsync sets up the handler, with optional revocation
 * checking, and installs ValidateCertificate as the validation callback. The callback copies the
 * policy errors, chain statuses, thumbprint, subject name and a self-signed flag into the public
 * properties, which are meaningful only once the handshake has reached it.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Network;

namespace A
{
    internal class ServerCertificateInspector(Uri serverUri, bool checkRevocation)
    {
        private readonly Uri serverUri = serverUri;
        private readonly bool checkRevocation = checkRevocation;

        private SslPolicyErrors? sslPolicyErrors;
        public SslPolicyErrors? SslPolicyErrors { get { return sslPolicyErrors; } set { sslPolicyErrors = value; } }

        private X509ChainStatus[]? chainStatuses;
        public X509ChainStatus[]? ChainStatuses { get { return chainStatuses; } set { chainStatuses = value; } }

        private string? certificateSubject;
        public string? CertificateSubject { get { return certificateSubject; } set { certificateSubject = value; } }

        private string? thumbprint;
        public string? Thumbprint { get { return thumbprint; } set { thumbprint = value; } }

        private bool isSelfSigned;
        public bool IsSelfSigned { get { return isSelfSigned; } set { isSelfSigned = value; } }

        public async Task InspectAsync()
        {
            string baseAddress = serverUri.GetComponents(UriComponents.SchemeAndServer, UriFormat.Unescaped);
            using HttpClientHandler handler = new HttpClientHandler();
            if (checkRevocation)
            {
                try
                {
                    handler.CheckCertificateRevocationList = true;
                }
                catch (PlatformNotSupportedException)
                {
                    // Handles platforms where setting the handler property throws; the fallback is
                    // a process-wide setting, so it also applies to other connections in the
                    // process.
                    ServicePointManager.CheckCertificateRevocationList = true;
                }
            }

            handler.ServerCertificateCustomValidationCallback = ValidateCertificate;
            using CMHttpClientLight client = new CMHttpClientLight(handler);
            // When the callback returns false, the request fails with an exception, but the
            // properties have already been filled in.
            HttpResponseMessage response = await ((HttpClient)client).GetAsync(baseAddress);
        }

        private bool ValidateCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            X509Certificate2 fullCertificate = new X509Certificate2(certificate.GetRawCertData());
            SslPolicyErrors = errors;
            ChainStatuses = chain.ChainStatus;
            Thumbprint = fullCertificate.Thumbprint;
            // Any certificate whose issuer name equals its subject name counts as self-signed; no
            // signature is checked here.
            IsSelfSigned = certificate.Subject == certificate.Issuer;
            CertificateSubject = fullCertificate.GetNameInfo(X509NameType.SimpleName, forIssuer: false);
            // Accepts the connection only when the platform reported no policy errors at all.
            return errors == System.Net.Security.SslPolicyErrors.None;
        }
    }
}
