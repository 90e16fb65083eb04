using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Dratanor.ConnectionManager.Common;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Interfaces.Security;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Models.Encryption;
using Dratanor.ConnectionManager.Core;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.Utils;
using Dratanor.ConnectionManager.ExternalStorage;
using DryIoc;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Core;
using MvvmCross.IoC;
using MvvmCross.Localization;
using MvvmCross.Plugin.JsonLocalization;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Xunit;

namespace Dratanor.ConnectionManager.Tests.Core
{
    /// <summary>
    /// The WPF host's part of the program (010 Wpf1/AppSetup.cs and the platform services 010 implements), on a data
    /// folder of this machine. <see cref="StartAsync"/> runs the setup as AppSetup does, then AppStart as the main window does.
    /// </summary>
    internal sealed class HostPlatform : MvxSetup<App>, IDisposable
    {
        private IContainer container;
        private DryIocMvxIocProvider provider;

        private HostPlatform(string folder)
        {
            Settings = new AppSettings(folder);
        }

        public AppSettings Settings { get; }

        public Presenter Views { get; } = new Presenter();

        public BrowserManager Browser { get; } = new BrowserManager();

        public static List<string> Log { get; } = new List<string>();

        /// <summary>
        /// Waits until <paramref name="condition"/> holds; <paramref name="state"/> tells what was seen instead. The program's
        /// background work may change a collection while the test reads it (the views read them on the UI thread): such a
        /// read is made again.
        /// </summary>
        public static async Task Until(Func<bool> condition, Func<string> state = null)
        {
            for (var i = 0; i < 400 && !Holds(condition); i++)
                await Task.Delay(50);
            if (!Holds(condition))
                lock (Log)
                    Assert.Fail(state?.Invoke() + " | " + string.Join(" | ", Log.Where(l => !l.Contains("Settings.dat"))));
        }

        private static bool Holds(Func<bool> condition)
        {
            try
            {
                return condition();
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        /// <summary>The first start's dialogs as the user answers them: local mode, the data folder, an encrypted storage with <paramref name="password"/>.</summary>
        public async Task CreateEncryptedStorageAsync(string dataFolder, string password)
        {
            var mode = await Views.WaitFor<SelectApplicationModeDialogViewModel>();
            mode.ApplicationMode = ApplicationMode.Local;
            mode.StorageMode = DataFormatType.EncryptedJson;
            mode.DataFolder = dataFolder;
            mode.NextCommand.Execute();
            var create = await Views.WaitFor<CreateStorageDialogViewModel>();
            create.SetPasswordCommand.Execute(Storage.StorageHost.Password(password));
            create.SetConfirmPasswordCommand.Execute(Storage.StorageHost.Password(password));
            create.CreateStorageCommand.Execute();
            (await Views.WaitFor<NotifyDialogViewModel>()).ConfirmCommand.Execute();
        }

        /// <summary>Starts the program on <paramref name="folder"/> (the data folder its settings hold) with the command line <paramref name="args"/>.</summary>
        public static async Task<HostPlatform> StartAsync(string folder = null, params string[] args)
        {
            var host = new HostPlatform(folder ?? Directory.CreateTempSubdirectory("cm-core-").FullName);
            host.Initialize();
            // 010's App hands its command line to the start as the hint (GetAppStartHint)
            await Mvx.IoCProvider.Resolve<IMvxAppStart>().StartAsync(args);
            return host;
        }

        public T Resolve<T>() where T : class => container.Resolve<T>();

        protected override IMvxIoCProvider CreateIocProvider()
        {
            container = new Container(rules => rules.WithTrackingDisposableTransients());
            container.RegisterInstance(typeof(IAppSettings), Settings);
            container.Register<IAppWaitStateManager, AppWaitStateManager>(Reuse.Singleton);
            container.Register<IWatchDogManager, WatchDogManager>(Reuse.Singleton);
            container.Register<IWinDecryptPassword, WinDecryptPassword>(Reuse.Singleton);
            container.Register<IWinRdpDecryptPassword, WinRdpDecryptPassword>(Reuse.Singleton);
            container.Register<IEncryptionAlgorythm, EncryptionAlgorythm>(Reuse.Singleton);
            container.RegisterInstance(typeof(IBrowserManager), Browser);
            container.Register<IFileAccessManager, FileAccessManager>(Reuse.Transient);
            container.Register<IForegroundWindowManager, ForegroundWindowManager>(Reuse.Singleton);
            container.Register<ILogLevelManager, LogLevelManager>(Reuse.Singleton);
            container.Register<IUserCertificateProvider, UserCertificateProvider>(Reuse.Singleton);

            container.RegisterCoreServices();

            // AppSetup registers the view models of its assembly; the program's view models are Core's
            var viewModelTypes = typeof(App).Assembly.GetTypes()
                .Where(t => t.IsAssignableTo(typeof(MvxViewModel)) && !t.IsAbstract && !t.ContainsGenericParameters);
            foreach (var vmType in viewModelTypes)
                container.Register(typeof(IMvxViewModel), vmType);

            return provider = new DryIocMvxIocProvider(container);
        }

        protected override ILoggerFactory CreateLogFactory() => LoggerFactory.Create(builder => builder.AddProvider(new ListLoggerProvider()));

        protected override void InitializeLastChance(IMvxIoCProvider iocProvider)
        {
            base.InitializeLastChance(iocProvider);

            Mvx.IoCProvider.RegisterSingleton<IMvxViewPresenter>(Views);
            Mvx.IoCProvider.RegisterSingleton<IMvxResourceLoader>(new OutputFolderResourceLoader());
            JsonConvert.DefaultSettings = () => new JsonSerializerSettings()
            {
                Converters = new List<JsonConverter>() { new StringEnumConverter() },
                DateFormatHandling = DateFormatHandling.IsoDateFormat,
                TypeNameHandling = TypeNameHandling.All
            };

            var textProviderBuilder = new TextProviderBuilder();
            // the test runner's command line is not the program's: no arguments
            var args = new CommandLineArguments(Array.Empty<string>());
            textProviderBuilder.LoadResources(string.IsNullOrEmpty(args.Locale) ? "en-US" : args.Locale);
            Mvx.IoCProvider.RegisterSingleton<IMvxTextProviderBuilder>(textProviderBuilder);
            Mvx.IoCProvider.RegisterSingleton<IMvxTextProvider>(textProviderBuilder.TextProvider);
        }

        /// <summary>Waits until the program has done its work: no wait state for a while (the user gets the window back).</summary>
        public async Task Idle()
        {
            var waitState = (AppWaitStateManager)container.Resolve<IAppWaitStateManager>();
            for (int quiet = 0, i = 0; quiet < 4 && i < 200; i++)
            {
                quiet = waitState.IsWaiting ? 0 : quiet + 1;
                await Task.Delay(50);
            }
        }

        public void Dispose()
        {
            Idle().Wait();
            // the program ends: Mvx.IoCProvider is no longer this program's
            provider?.Dispose();
            container?.Dispose();
        }

        /// <summary>
        /// The view layer: shows a view for each view model navigated to (the view runs the view model's appearing
        /// events) and closes it again; tests find the open view models here and drive them as their views do.
        /// </summary>
        public sealed class Presenter : IMvxViewPresenter
        {
            private readonly List<IMvxViewModel> open = new List<IMvxViewModel>();

            public List<IMvxViewModel> Shown { get; } = new List<IMvxViewModel>();

            public Task<bool> Show(MvxViewModelRequest request)
            {
                var viewModel = ((MvxViewModelInstanceRequest)request).ViewModelInstance;
                lock (open)
                {
                    open.Add(viewModel);
                    Shown.Add(viewModel);
                }

                viewModel.ViewAppearing();
                viewModel.ViewAppeared();
                return Task.FromResult(true);
            }

            public Task<bool> Close(IMvxViewModel viewModel)
            {
                lock (open)
                    open.Remove(viewModel);
                return Task.FromResult(true);
            }

            public bool IsOpen(IMvxViewModel viewModel)
            {
                lock (open)
                    return open.Contains(viewModel);
            }

            /// <summary>Waits until a view model of type T is shown and open (and matches <paramref name="where"/>).</summary>
            public async Task<T> WaitFor<T>(Func<T, bool> where = null) where T : class, IMvxViewModel
            {
                for (var i = 0; i < 200; i++)
                {
                    lock (open)
                    {
                        var found = open.OfType<T>().LastOrDefault(vm => where == null || where(vm));
                        if (found != null)
                            return found;
                    }

                    await Task.Delay(50);
                }

                lock (open)
                    throw new TimeoutException($"{typeof(T).Name} not shown; open: {string.Join(", ", open.Select(vm => vm.GetType().Name))}; log: {string.Join(" | ", Log)}");
            }
        }

        /// <summary>010's AppSettings (registry, Properties.Settings) with its values kept in memory.</summary>
        public sealed class AppSettings : AppSettingsBase
        {
            private readonly Dictionary<GeneralConfigKey, string> perUser = new Dictionary<GeneralConfigKey, string>();
            private readonly List<string> externalLauncherFolders = new List<string> { Path.Combine(Path.GetTempPath(), ExternalLauncherDefines.ExternalLauncherFolderName) };

            public AppSettings(string folder)
            {
                AppDataFolder = folder;
            }

            public override string AppName => "Dratanor Connection Manager";
            public override string AboutLocalVaultUrl => "https://docs.vendor.example/online-help/local-data-vault/index.htm?";
            public override string AppDataFolder { get; set; }
            public override string DefaultAppDataFolder => AppDataFolder;
            public override string AppSharedDataFolder => Path.Combine(AppDataFolder, "Shared");
            public override string LocalStorageFileName => "ConnectionManager.dat";
            public override string AppSettingsFileName => "Settings.dat";
            public override string BackupFileName => "Dratanor Connection Manager.backup.json";
            public override string ApprovedSsUrlStorageFileName => "ApprovedSsUrlStorage.dat";
            public override string PublicKeyFingerprintStorageFileName => "PublicKeyFingerprintStorage.dat";
            public override string TlsValidationBypassStorageFileName => "TlsValidationBypassStorage.dat";
            public override IList<string> ExternalLauncherFolders => externalLauncherFolders;
            public override ApplicationMode ApplicationMode { get; set; }
            public override DataFormatType StorageMode { get; set; }
            public override UserSettings DefaultUserSettings => new UserSettings
            {
                RdpSettings = new RdpSecret { AutoExpand = true, IsLocalClipboardEnabled = true, DesktopSize = DesktopSize.Responsive, ColorDepth = ColorDepth.Deep, Audio = AudioResources.PlayOnRemote, Port = "3389" },
                SshSettings = new SshSecret { CharacterSet = "Unicode (UTF-8)", Font = "Courier New", FontSize = 8, Port = "22", TerminalColors = SshTerminalColors.DefaultPreset },
                TabNamingSettings = new TabNamingSettings { DisplayServerNameBeforeSecretName = true, ReplaceLocalSecretNameWithMapped = false }
            };
            public override bool FrequentScreenShots => false;
            public override bool IsMacApp => false;
            public override bool MonitorProtocolHandlerFolder => false;
            public override int ApplicationProcessId => Environment.ProcessId;
            public override bool UseAltSelectAppModeUi => false;
            public override bool IsAppInLockedMode => ApplicationMode == ApplicationMode.Locked;
            public override int SSUrlVerificationType => 0;
            public override bool SSHttpsCheckEnabled => GetConfigValue(GeneralConfigKey.DisableSSHttpsCheck) != "1";
            public override List<string> AllowedDomains => null;
            public override PasswordDerivedKey LocalStorageKey { get; set; }
            public override PasswordDerivedKey OfflineCacheKey { get; set; }
            public override bool DisableCheckCertificateRevocationList => true;
            public override bool IsSavingCredentialsForLocalSecretsAllowed { get; set; }
            public override int TokenExpirationDelay => 0;
            public override bool ShowDisconnectMessage => GetConfigValue(GeneralConfigKey.ShowDisconnectMessage) != "0";
            public override string PreferredAuthentications => GetConfigValue(GeneralConfigKey.PreferredAuthentications);
            public override string AutoReauthenticate
            {
                get => GetConfigValue(GeneralConfigKey.AutoReauthenticate);
                set => SetConfigPerUserValue(GeneralConfigKey.AutoReauthenticate, value);
            }
            public override int TokenExpirationWarningDelay => 0;
            public override int ScreenshotsQueueLimit => int.Parse(GetConfigValue(GeneralConfigKey.ScreenshotsQueueLimit));
            public override string AdjustableScreenshotIntervalList => GetConfigValue(GeneralConfigKey.AdjustableScreenshotIntervalList);
            public override int ScreenshotIntervalMilliseconds => int.Parse(GetConfigValue(GeneralConfigKey.ScreenshotIntervalMilliseconds));
            public override int SSHConnectionTimeout => int.Parse(GetConfigValue(GeneralConfigKey.SSHConnectionTimeout));
            public override bool AltOrOptionAsMetaKey => true;
            public override bool SettingsAutoBackup => false;
            public override string SettingsAutoBackupInterval => "*0 0 * * *";
            public override bool DoNotShowWebBrowserError { get; set; }

            public override Task ActivateApplication() => Task.FromResult(true);

            protected override string GetConfigValueInternal(GeneralConfigKey key, bool perUserOnly = false)
            {
                lock (perUser)
                    return perUser.TryGetValue(key, out var value) ? value : null;
            }

            public override bool SetConfigPerUserValue(GeneralConfigKey key, string value)
            {
                lock (perUser)
                    perUser[key] = value;
                return true;
            }

            public override string GetAdminConfigValue(GeneralConfigKey key) => null;
        }

        /// <summary>010's wait state disables the window's input; here the state is only kept.</summary>
        public sealed class AppWaitStateManager : AppWaitStateManagerBase
        {
            public bool IsWaiting { get; private set; }

            protected override Task ActivateAppWaitStateOnTargetPlatform()
            {
                IsWaiting = true;
                return Task.CompletedTask;
            }

            protected override Task DeactivateAppWaitStateOnTargetPlatform()
            {
                IsWaiting = false;
                return Task.CompletedTask;
            }
        }

        /// <summary>010's watchdog manager starts the watchdog program (008) for this process; no watchdog runs here.</summary>
        public sealed class WatchDogManager : IWatchDogManager
        {
            public bool IsStarted { get; private set; }

            public Task Start()
            {
                IsStarted = true;
                return Task.CompletedTask;
            }

            public Task Stop(bool stopWatchDogProcess = false)
            {
                IsStarted = false;
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// 010 protects the settings with DPAPI (the user's key, CurrentUser scope); here a key of this process stands
        /// for the user's key: AES with a random IV, hex as 010 writes it; what does not decrypt answers null as in 010.
        /// </summary>
        public sealed class EncryptionAlgorythm : IEncryptionAlgorythm
        {
            private static readonly byte[] UserKey = RandomNumberGenerator.GetBytes(32);

            public string Encrypt(string toEncrypt)
            {
                using var aes = Aes.Create();
                aes.Key = UserKey;
                var data = aes.EncryptCbc(Encoding.Unicode.GetBytes(toEncrypt ?? string.Empty), aes.IV);
                return Convert.ToHexString(aes.IV.Concat(data).ToArray()).ToLowerInvariant();
            }

            public string Decrypt(string toDecrypt)
            {
                try
                {
                    var bytes = Convert.FromHexString(toDecrypt);
                    using var aes = Aes.Create();
                    aes.Key = UserKey;
                    return Encoding.Unicode.GetString(aes.DecryptCbc(bytes.AsSpan(16), bytes.AsSpan(0, 16)));
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>010 opens the default browser; here the opened addresses are kept.</summary>
        public sealed class BrowserManager : IBrowserManager
        {
            public List<string> Opened { get; } = new List<string>();

            public void OpenUrl(string url) => Opened.Add(url);

            public void OpenLoginUrl(string url, bool isPHCall = false) => Opened.Add(url);

            public Task RunExternalApplication(string app, string args)
            {
                Opened.Add(app + " " + args);
                return Task.CompletedTask;
            }
        }

        /// <summary>010 sets the file's ACL to full control for the user; the owner here has it already.</summary>
        public sealed class FileAccessManager : IFileAccessManager
        {
            public void GrantFullFileAccess(string filePath)
            {
            }
        }

        /// <summary>010 brings the main window to the front; there is no window here.</summary>
        public sealed class ForegroundWindowManager : IForegroundWindowManager
        {
            public void SetForegroundMainWindow()
            {
            }
        }

        /// <summary>010 sets log4net's level; here the level is kept.</summary>
        public sealed class LogLevelManager : ILogLevelManager
        {
            private LogLevel level = LogLevel.Information;

            public LogLevel[] AllowedLogLevels { get; } = { LogLevel.Error, LogLevel.Warning, LogLevel.Information, LogLevel.Debug };

            public LogLevel GetCurrentLogLevel() => level;

            public Task SetLogLevel(LogLevel newLogLevel)
            {
                level = newLogLevel;
                return Task.CompletedTask;
            }
        }

        /// <summary>The user's certificates from the current user's store (no certificate chosen for the user).</summary>
        public sealed class UserCertificateProvider : IUserCertificateProvider
        {
            public X509Certificate2 GetUserCertificate() => null;

            public X509Certificate2 GetCertByThumbprint(string thumbprint)
            {
                using var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadOnly);
                return store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false).OfType<X509Certificate2>().FirstOrDefault();
            }
        }

        /// <summary>The platform resource loader: resources are files of the output folder.</summary>
        private sealed class OutputFolderResourceLoader : IMvxResourceLoader
        {
            public bool ResourceExists(string resourcePath) => File.Exists(Path.Combine(AppContext.BaseDirectory, resourcePath));

            public string GetTextResource(string resourcePath) => File.ReadAllText(Path.Combine(AppContext.BaseDirectory, resourcePath));
        }

        /// <summary>010 logs through log4net; here warnings and errors are kept for the failure messages of the tests.</summary>
        private sealed class ListLoggerProvider : ILoggerProvider, ILogger
        {
            public ILogger CreateLogger(string categoryName) => this;

            public IDisposable BeginScope<TState>(TState state) => null;

            public bool IsEnabled(LogLevel logLevel) => logLevel >= LogLevel.Warning;

            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
            {
                if (IsEnabled(logLevel))
                    lock (HostPlatform.Log)
                        HostPlatform.Log.Add(formatter(state, exception) + " " + exception);
            }

            public void Dispose()
            {
            }
        }
    }
}
