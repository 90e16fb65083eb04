/*
 * Builds a secret session by fetching encrypted launcher arguments from a SOAP service and
 * decrypting them locally. A per-session child DI scope supplies the session object, the SOAP
 * client and the background worker. The server receives the public half of a fresh RSA key pair
 * and returns symmetric keys wrapped with it. Those keys AES-decrypt the arguments, which
 * subclasses parse, apply to the session and post-process. Init must run before CreateSession or
 * RetriveLauncherData, and StartWorker only after a successful CreateSession.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using AutoMapper;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.SecretServer.Models;
using Dratanor.ConnectionManager.SecretServer.Models.SoapService;
using DryIoc;
using Microsoft.Extensions.Logging;
using MvvmCross;

namespace Dratanor.ConnectionManager.SecretServer.Launchers
{
    internal abstract class LauncherBase
    {
        protected LauncherArguments LauncherArguments;
        protected SecretServerRepository Repository;
        protected SecretServerSecret Secret;
        protected readonly IMapper Mapper;
        protected readonly IResolverContext Scope;
        protected readonly IAppSettings AppSettings;
        
        /// <summary>
        /// Set only through Init and read when fetching arguments and starting the worker, so it
        /// must be assigned before either.
        /// </summary>
        private LaunchedSecretData launchedSecretData;

        /// <summary>
        /// Opened lazily by GetSessionScope and shared by every resolve in this launcher; disposed
        /// if CreateSession fails.
        /// </summary>
        private IResolverContext sessionScope;

        protected abstract Task PostProcessSessionSettings(IInternalSecretSession session);

        protected abstract Secret SetupConnectionManagerSecret();
        
        protected abstract LauncherArguments ParseLauncherArguments(string decryptedLauncherArguments);

        public LauncherBase(SecretServerSecret secret, SecretServerRepository repository, IMapper mapper, IResolverContext scope, IAppSettings appSettings)
        {
            Secret = secret;
            Repository = repository;
            Mapper = mapper;
            Scope = scope;
            AppSettings = appSettings;
        }

        /// <summary>
        /// Depends on sessionScope and LauncherArguments, both of which are populated by
        /// CreateSession, so calling this earlier dereferences null.
        /// </summary>
        public void StartWorker()
        {
            sessionScope.Resolve<ISecretServerSessionBackgroundWork>().Start(launchedSecretData.SecretServerSessionGuid, LauncherArguments.InactivityTimeoutMinutes, LauncherArguments.sessionCallbackIntervalSeconds);
        }

        /// <summary>
        /// Repeated calls return the same child scope, so the session, SOAP clients and worker all
        /// resolve from one scope.
        /// </summary>
        public IResolverContext GetSessionScope()
        {
            if (sessionScope == null)
            {
                sessionScope = ResolverContext.OpenScope(Scope);
            }

            return sessionScope;
        }
        
        public void Init(LaunchedSecretData launchedSecretData)
        {
            this.launchedSecretData = launchedSecretData;
        }
        
        /// <summary>
        /// Fills the session in a fixed order: scope and server secret first, then decrypted
        /// arguments, then the derived settings, then the subclass hook, and finally a status
        /// update to the server.
        /// </summary>
        public virtual async Task<IInternalSecretSession> CreateSession()
        {
            try
            {
                var scope = GetSessionScope();

                var session = scope.Resolve<IInternalSecretSession>();
                session.Scope = scope;
                session.SecretServerSecret = Secret;
                // Retrieve launcher arguments
                LauncherArguments = await RetriveLauncherData(session);
                // LauncherArguments is assigned before the abstract SetupConnectionManagerSecret
                // and PostProcessSessionSettings run, so overrides can read the parsed arguments.
                session.SecretServerSessionId = LauncherArguments.sessionkey;
                session.Secret = SetupConnectionManagerSecret();
                session.SessionRecordingRequired = LauncherArguments.record;
                // True only when recording is required and not hidden: record=true, hide=false
                // gives true, while record=false gives false whatever hide says.
                session.ShowRecordingIndicator = session.SessionRecordingRequired && !LauncherArguments.hideRecordingIndicator;

                await PostProcessSessionSettings(session);

                // Uses the session key from the arguments and runs only after the subclass hook,
                // so a failure in either path goes to the cleanup below.
                var res = await sessionScope.Resolve<ISoapServiceClient>()
                    .UpdateSessionStatusResult(LauncherArguments.sessionkey).ConfigureAwait(false);

                return session;
            }
            catch
            {
                // Disposes the child scope on any failure and rethrows the original exception
                // unchanged.
                sessionScope?.Dispose();
                throw;
            }
        }

        /// <summary>
        ///     Retrieve the launcher arguments and provide decrypted data to the InternalSecretSession
        /// </summary>
        /// <returns></returns>
        private async Task<LauncherArguments> RetriveLauncherData(IInternalSecretSession session)
        {
            // The client comes from the same session scope, and its endpoint and HTTPS handling
            // come from the data passed to Init.
            var soapClient = GetSessionScope().Resolve<ISoapServiceClient>();
            soapClient.Url = launchedSecretData.SoapServiceUrl;
            soapClient.BypassHttpsErrors = launchedSecretData.BypassHttpsErrors;
            byte[] publicKeyBlob = null;
            // A new RSA key pair is created for each call, and only its public part is exported
            // and sent. The private key stays in this object and is discarded when the using block
            // ends.
            using (var rsa = new RSACryptoServiceProvider())
            {
                publicKeyBlob = rsa.ExportCspBlob(false);
                var encryptedLauncherArguments = await soapClient.GetLauncherArguments(launchedSecretData.SoapServiceGuid, launchedSecretData.SecretServerApiVersion).ConfigureAwait(false);
                var symmetricKeys = await soapClient.GetGetSymmetricKey(launchedSecretData.SoapServiceGuid, publicKeyBlob).ConfigureAwait(false);
                var decryptedKeys = DecryptKeys(rsa, symmetricKeys);

                // Assign session key to release sessions on closure
                if (session != null)
                {
                    session.SessionKey = decryptedKeys.SessionKey;
                }

                // The arguments are decrypted with Key and Iv; the session key pair is only stored
                // on the session.
                var decryptewLauncherArguments = Decrypt<string>(encryptedLauncherArguments, decryptedKeys);
                return ParseLauncherArguments(decryptewLauncherArguments);
            }
        }

        /// <summary>
        ///     Retrieve the launcher arguments without an associated session
        /// </summary>
        /// <returns></returns>
        public async Task<LauncherArguments> RetriveLauncherData()
        {
            return await RetriveLauncherData(null);
        }
        
        /// <summary>
        /// Parses the hex text into bytes, AES-decrypts them with the provider's default mode and
        /// padding, and reads the result as UTF-16 text before converting it to T.
        /// </summary>
        private T Decrypt<T>(string value, EncryptionKeys keys)
            where T : IConvertible
        {
            using (var aes = new AesCryptoServiceProvider())
            {
                using (var decryptor = aes.CreateDecryptor(keys.Key, keys.Iv))
                {
                    var bytes = ConvertHexStringToByteArray(value);
                    var inputBuffer = decryptor.TransformFinalBlock(bytes, 0, bytes.Length);
                    return (T) Convert.ChangeType(Encoding.Unicode.GetString(inputBuffer), typeof(T));
                }
            }
        }

        /// <summary>
        /// Each pair of hex digits becomes one byte, so "0aFF" yields 0x0A and 0xFF. An odd length
        /// throws ArgumentException, and a non-hex pair makes byte.Parse throw.
        /// </summary>
        private static byte[] ConvertHexStringToByteArray(string hexString)
        {
            if (hexString.Length % 2 != 0)
            {
                throw new ArgumentException(
                    string.Format(CultureInfo.InvariantCulture,
                        "$The binary key cannot have an odd number of digits: '{0}'", hexString));
            }

            var byteArray = new byte[hexString.Length / 2];
            for (int index = 0; index < byteArray.Length; ++index)
            {
                string s = hexString.Substring(index * 2, 2);
                byteArray[index] = byte.Parse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }

            return byteArray;
        }

        /// <summary>
        /// Each value is unwrapped with RSA using OAEP padding (the true flag). IV and Key are
        /// always decrypted, while the session IV and key stay null when the server omits them. The
        /// debug log records only whether each value is present, never its contents.
        /// </summary>
        private EncryptionKeys DecryptKeys(RSACryptoServiceProvider rsa, GetSymmetricKeyResult keys)
        {
            var log = Mvx.IoCProvider.GetSingleton<ILoggerFactory>().CreateLogger<LauncherBase>();
            log.LogDebug($"{nameof(keys.IV)} is not null = {keys.IV != null}, " +
                              $"{nameof(keys.Key)} is not null = {keys.Key != null}, " +
                              $"{nameof(keys.SessionIV)} is not null = {keys.SessionIV != null}, " +
                              $"{nameof(keys.SessionKey)} is not null = {keys.SessionKey != null}");

            var encryptionKeys = new EncryptionKeys
            {
                Iv = rsa.Decrypt(keys.IV, true),
                Key = rsa.Decrypt(keys.Key, true),
                SessionIv = keys.SessionIV != null ?  rsa.Decrypt(keys.SessionIV, true) : null,
                SessionKey = keys.SessionKey != null ? rsa.Decrypt(keys.SessionKey, true) : null
            };

            return encryptionKeys;
        }
    }
}
