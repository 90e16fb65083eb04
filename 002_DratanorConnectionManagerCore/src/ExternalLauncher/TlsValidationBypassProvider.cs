using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Interfaces.Security;
using Newtonsoft.Json;

namespace Dratanor.ConnectionManager.Core.ExternalLauncher
{
    /// <summary>
    /// Stores TLS validation errors that were explicitly chosen by a user to bypass for a specific host and certificate.
    /// Storage is encrypted and is loaded into an in-memory cache on first use.
    /// </summary>
    class TlsValidationBypassProvider : ITlsValidationBypassProvider
    {
        private readonly IAppSettings _appSettings;
        private readonly IEncryptionAlgorythm _cryptography;
        private ConcurrentDictionary<string, List<System.Security.Cryptography.X509Certificates.X509ChainStatusFlags>> _errorsByHost;
        private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Initializes a new instance of the <see cref="TlsValidationBypassProvider"/> class.
        /// </summary>
        /// <param name="appSettings">The application settings.</param>
        /// <param name="cryptography">The cryptography helper that protects the stored data.</param>
        public TlsValidationBypassProvider(IAppSettings appSettings, IEncryptionAlgorythm cryptography)
        {
            _appSettings = appSettings;
            _cryptography = cryptography;
        }

        private string _storageFilePath => Path.Combine(_appSettings.AppDataFolder, _appSettings.TlsValidationBypassStorageFileName);

        /// <summary>
        /// Determines whether all supplied errors have previously been accepted for the same host, port and certificate.
        /// </summary>
        /// <param name="uri">The destination URI.</param>
        /// <param name="thumbprint">The thumbprint of the server's certificate.</param>
        /// <param name="errors">The certificate validation errors to inspect.</param>
        /// <returns>
        /// <see langword="true"/> when every supplied error was previously remembered for the same host, port and certificate;
        /// otherwise, <see langword="false"/>.
        /// </returns>
        public bool AreErrorsBypassed(Uri uri, string thumbprint, X509ChainStatus[] errors)
        {
            Load();

            var errorFlags = errors.Select(x => x.Status).ToList();
            var key = GetBypassKey(uri, thumbprint);

            if (_errorsByHost.TryGetValue(key, out var storedFlags))
            {
                return storedFlags.Intersect(errorFlags).Count() == errorFlags.Count;
            }

            return false;
        }

        /// <summary>
        /// Records the supplied validation errors for later reuse with the same host, port and certificate.
        /// </summary>
        /// <param name="uri">The destination URI.</param>
        /// <param name="thumbprint">The thumbprint of the server's certificate.</param>
        /// <param name="errors">The certificate validation errors to remember.</param>
        public void RememberBypassedErrors(Uri uri, string thumbprint, X509ChainStatus[] errors)
        {
            Load();

            var errorFlags = errors.Select(x => x.Status).ToList();
            var key = GetBypassKey(uri, thumbprint);

            if (_errorsByHost.TryGetValue(key, out var storedFlags))
            {
                errorFlags = storedFlags.Concat(errorFlags).Distinct().ToList();
            }

            _errorsByHost[key] = errorFlags;
            _ = PersistAsync();
        }

        /// <summary>
        /// Loads the stored bypass data into the in-memory cache if it has not been loaded already.
        /// </summary>
        public void Load()
        {
            if (_errorsByHost == null)
            {
                try
                {
                    if (!File.Exists(_storageFilePath))
                    {
                        Directory.CreateDirectory(_appSettings.AppDataFolder);
                    }

                    var data = _cryptography.Decrypt(File.ReadAllText(_storageFilePath));
                    _errorsByHost = JsonConvert.DeserializeObject<ConcurrentDictionary<string, List<System.Security.Cryptography.X509Certificates.X509ChainStatusFlags>>>(data);
                }
                catch
                {
                    _errorsByHost = new ConcurrentDictionary<string, List<System.Security.Cryptography.X509Certificates.X509ChainStatusFlags>>();
                }
            }
        }

        private Task PersistAsync()
        {
            return Task.Run(async () =>
            {
                await _lock.WaitAsync().ConfigureAwait(false);
                try
                {
                    var data = _cryptography.Encrypt(JsonConvert.SerializeObject(_errorsByHost));
                    File.WriteAllText(_storageFilePath, data);
                }
                catch
                {
                }
                finally
                {
                    _lock.Release();
                }
            });
        }

        private string GetBypassKey(Uri uri, string thumbprint) => uri.GetComponents(UriComponents.HostAndPort, UriFormat.Unescaped).ToLowerInvariant() + "|" + thumbprint;

        /// <summary>
        /// Clears the in-memory cache of stored bypass data.
        /// </summary>
        public void Unload()
        {
            _errorsByHost = null;
        }
    }
}
