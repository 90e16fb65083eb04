using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Dratanor.ConnectionManager.Tests.Support
{
    /// <summary>An https endpoint on this machine that answers every request with an empty 200, under the certificate it is given.</summary>
    public sealed class TlsEndpoint : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

        public TlsEndpoint(X509Certificate2 certificate)
        {
            Certificate = certificate;
            listener.Start();
            _ = Task.Run(AcceptAsync);
        }

        /// <summary>The certificate that the next connection gets.</summary>
        public X509Certificate2 Certificate { get; set; }

        public string Url => $"https://localhost:{((IPEndPoint)listener.LocalEndpoint).Port}/";

        /// <summary>A self-signed server certificate issued for <paramref name="dnsName"/>.</summary>
        public static X509Certificate2 SelfSigned(string dnsName)
        {
            using var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=" + dnsName, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddDnsName(dnsName);
            request.CertificateExtensions.Add(names.Build());
            using var created = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
            return X509CertificateLoader.LoadPkcs12(created.Export(X509ContentType.Pfx), null);
        }

        private async Task AcceptAsync()
        {
            while (true)
            {
                var client = await listener.AcceptTcpClientAsync();
                _ = Task.Run(async () =>
                {
                    using (client)
                    using (var tls = new SslStream(client.GetStream()))
                    {
                        try
                        {
                            await tls.AuthenticateAsServerAsync(Certificate);
                            var reader = new StreamReader(tls);
                            var length = 0;
                            for (var line = await reader.ReadLineAsync(); !string.IsNullOrEmpty(line); line = await reader.ReadLineAsync())
                            {
                                if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                                    length = int.Parse(line.Substring("Content-Length:".Length));
                            }

                            if (length > 0)
                                await reader.ReadAsync(new char[length], 0, length);
                            await tls.WriteAsync("HTTP/1.1 200 OK\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"u8.ToArray());
                        }
                        catch (Exception)
                        {
                        }
                    }
                });
            }
        }

        public void Dispose() => listener.Stop();
    }
}
