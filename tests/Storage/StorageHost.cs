using System.Reflection;
using System.Security;
using System.Text;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Interfaces.Security;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.ExternalStorage;
using Dratanor.ConnectionManager.LocalStorage;
using DryIoc;
using FluentValidation.Results;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using MvvmCross.Base;
using MvvmCross.Plugin.Messenger;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Dratanor.ConnectionManager.Tests.Storage
{
    /// <summary>
    /// The storage services as the program registers them (RegisterExternalStorageServices,
    /// RegisterLocalStorageServices) over the platform services that 010 registers, on a temporary folder.
    /// </summary>
    internal sealed class StorageHost : IDisposable
    {
        static StorageHost()
        {
            // Json.NET defaults as 010's AppSetup sets them; the encrypted store relies on TypeNameHandling.All.
            JsonConvert.DefaultSettings = () => new JsonSerializerSettings
            {
                Converters = new List<JsonConverter> { new StringEnumConverter() },
                DateFormatHandling = DateFormatHandling.IsoDateFormat,
                TypeNameHandling = TypeNameHandling.All,
            };
        }

        public StorageHost(string folder = null, bool autoBackup = false)
        {
            Folder = folder ?? Directory.CreateTempSubdirectory("cm-storage-").FullName;
            var settings = DispatchProxy.Create<IAppSettings, AppSettingsDouble>();
            ((AppSettingsDouble)(object)settings).Set(Folder, autoBackup);

            Container = new Container(rules => rules.WithTrackingDisposableTransients());
            Container.RegisterDelegate<IResolverContext>(resolver => resolver, Reuse.ScopedOrSingleton);
            Container.RegisterInstance(typeof(IAppSettings), settings);
            Container.RegisterInstance(typeof(ILoggerFactory), NullLoggerFactory.Instance);
            Container.Register(typeof(ILogger<>), typeof(NullLogger<>));
            Container.Register<IMvxMessenger, MvxMessengerHub>(Reuse.Singleton);
            Container.Register<IMvxResourceLoader, OutputFolderResourceLoader>(Reuse.Singleton);
            Container.Register<IEncryptionAlgorythm, PlainEncryption>(Reuse.Singleton);
            Container.Register<IValidation, NamedEntityValidation>(Reuse.Singleton);
            Container.Register<IWinDecryptPassword, WinDecryptPassword>(Reuse.Singleton);
            Container.Register<IWinRdpDecryptPassword, WinRdpDecryptPassword>(Reuse.Singleton);
            Container.RegisterExternalStorageServices();
            Container.RegisterLocalStorageServices();
            _ = new DryIocMvxIocProvider(Container);
        }

        public string Folder { get; }

        public IContainer Container { get; }

        public ILocalStorageFacade Facade => Container.Resolve<ILocalStorageFacade>();

        public ILocalStorage Storage => Container.Resolve<ILocalStorage>();

        public IExportImportLocalStorage ExportImport => Container.Resolve<IExportImportLocalStorage>();

        public IExternalStorageProvider External => Container.Resolve<IExternalStorageProvider>();

        public static SecureString Password(string text)
        {
            var password = new SecureString();
            foreach (var c in text)
            {
                password.AppendChar(c);
            }

            return password;
        }

        /// <summary>Opens the store of <paramref name="folder"/> in a new program instance, as the unlock does.</summary>
        public static async Task<StorageHost> OpenAsync(string folder, string password)
        {
            var host = new StorageHost(folder);
            var format = await host.Facade.Load(folder);
            if (format == DataFormatType.EncryptedJson && password != null)
            {
                await host.Facade.LoadEncrypted(folder, Password(password));
            }

            return host;
        }

        /// <summary>Saves run in the background: reopen the store until <paramref name="check"/> holds.</summary>
        public static Task ReopenUntilAsync(string folder, string password, Action<StorageHost> check) => RetryAsync(async () =>
        {
            using var host = await OpenAsync(folder, password);
            check(host);
        });

        /// <summary>Saves run in the background (each unlock saves again): retry while one may be writing the file.</summary>
        public static async Task RetryAsync(Func<Task> attempt)
        {
            for (var i = 0; ; i++)
            {
                try
                {
                    await attempt();
                    return;
                }
                catch (Exception) when (i < 40)
                {
                    await Task.Delay(250);
                }
            }
        }

        public void Dispose()
        {
            Container.Dispose();
        }

        public class AppSettingsDouble : DispatchProxy
        {
            private readonly Dictionary<string, object> values = new Dictionary<string, object>();

            public void Set(string folder, bool autoBackup)
            {
                values[nameof(IAppSettings.AppDataFolder)] = folder;
                values[nameof(IAppSettings.LocalStorageFileName)] = "LocalStorage.dat";
                values[nameof(IAppSettings.AppSettingsFileName)] = "UserSettings.dat";
                values[nameof(IAppSettings.ApprovedSsUrlStorageFileName)] = "ApprovedUrls.dat";
                values[nameof(IAppSettings.PublicKeyFingerprintStorageFileName)] = "Fingerprints.dat";
                values[nameof(IAppSettings.TlsValidationBypassStorageFileName)] = "TlsBypass.dat";
                values[nameof(IAppSettings.IsSavingCredentialsForLocalSecretsAllowed)] = true;
                values[nameof(IAppSettings.SettingsAutoBackup)] = autoBackup;
                values[nameof(IAppSettings.SettingsAutoBackupInterval)] = "*0 0 * * *";
            }

            protected override object Invoke(MethodInfo method, object[] args)
            {
                var name = method.Name.Substring(4);
                if (method.Name.StartsWith("set_"))
                {
                    values[name] = args[0];
                    return null;
                }

                if (name == nameof(IAppSettings.DefaultUserSettings))
                {
                    return DefaultUserSettings();
                }

                return values.TryGetValue(name, out var value) ? value
                    : method.ReturnType.IsValueType ? Activator.CreateInstance(method.ReturnType) : null;
            }

            private static UserSettings DefaultUserSettings() => new UserSettings
            {
                RdpSettings = new RdpSecret { ColorDepth = ColorDepth.High16, DesktopSize = DesktopSize.ClientArea, Audio = AudioResources.PlayOnLocal, IsLocalClipboardEnabled = true },
                SshSettings = new SshSecret { CharacterSet = "UTF-8", Font = "Consolas", FontSize = 12, TerminalColors = SshTerminalColors.Presets[0], Tunnels = new List<SshTunnel>() },
                TabNamingSettings = new TabNamingSettings(),
            };
        }

        /// <summary>Stands in for 010's DPAPI settings encryption.</summary>
        private sealed class PlainEncryption : IEncryptionAlgorythm
        {
            public string Encrypt(string toEncrypt) => Convert.ToBase64String(Encoding.UTF8.GetBytes(toEncrypt));

            public string Decrypt(string toDecrypt) => Encoding.UTF8.GetString(Convert.FromBase64String(toDecrypt));
        }

        /// <summary>Stands in for 002's validation: an entity needs a name.</summary>
        private sealed class NamedEntityValidation : IValidation
        {
            public ValidationResult Validate<T>(T instance) => string.IsNullOrEmpty((instance as SecretRepositoryEntity)?.Name)
                ? new ValidationResult(new[] { new ValidationFailure("Name", "Name is required") })
                : new ValidationResult();
        }

        /// <summary>Stands in for the platform resource loader: resources are files of the output folder.</summary>
        private sealed class OutputFolderResourceLoader : IMvxResourceLoader
        {
            public bool ResourceExists(string resourcePath) => File.Exists(Path.Combine(AppContext.BaseDirectory, resourcePath));

            public string GetTextResource(string resourcePath) => File.ReadAllText(Path.Combine(AppContext.BaseDirectory, resourcePath));
        }
    }
}
