/*
 * Boots the WPF application and shuts down any second copy run by the same user: OnStartup takes a
 * per-user named mutex, configures log4net, builds MainWindow, then starts InitializeAsync without
 * awaiting it. InitializeAsync resolves settings and logging from the MvvmCross IoC container,
 * applies the Windows light or dark theme, checks for a conflicting all-users install, adjusts the
 * launcher temp folder, and may run an update check behind a splash window before showing
 * MainWindow or shutting down. SafeFileLog appends to a temp file and works without IoC, so the
 * exception handlers and early startup failures fall back to it. OnExit releases the mutex taken
 * in OnStartup.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Management;
using System.Reflection;
using System.Security.Principal;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Dratanor.ConnectionManager.Wpf.Views.Dialogs;
using log4net.Config;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using MvvmCross;
using MvvmCross.Core;
using MvvmCross.Platforms.Wpf.Views;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Wpf.Windows;
using Application = System.Windows.Application;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Wpf.Utills;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Core.Utils;
using Dratanor.ConnectionManager.Core.Managers;

namespace Dratanor.ConnectionManager.Wpf
{
    public partial class App : MvxApplication
    {
        /// <summary>
        /// Owned from OnStartup until OnExit; it stays null when this process was not the first
        /// instance.
        /// </summary>
        private System.Threading.Mutex myMutex;
        private SplashWindow splash;
        /// <summary>
        /// Command-line arguments saved in OnStartup and handed to MvvmCross as the start hint by
        /// GetAppStartHint.
        /// </summary>
        private string[] arguments;
        private const string RegistryKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize";
        private const string RegistryValueName = "AppsUseLightTheme";
        private const string CefBrowserLogFile = "CefBrowser.log";
        /// <summary>
        /// Null until InitializeAsync resolves the logger factory, so code that runs earlier cannot
        /// use it.
        /// </summary>
        private ILogger<App> log;
        private IAppSettings appSettings;

        enum WindowsTheme
        {
            Light,
            Dark,
        };

        public App()
        {
            // Turns off hardware rendering for every window in the process.
            RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            // Catches exceptions on Windows Forms message loops, which the WPF dispatcher handler
            // below does not see.
            System.Windows.Forms.Application.ThreadException += Application_ThreadException;
        }

        /// <summary>
        /// Checks run in order: shutdown state, then exceptions whose Source is Rebex.Terminal,
        /// which are ignored, then IoC availability. Only after those is the exception passed to
        /// IErrorProcessingManager.
        /// </summary>
        private void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            // During shutdown or very early in startup, IoC may not be available
            if (this.Dispatcher == null || this.Dispatcher.HasShutdownStarted || this.Dispatcher.HasShutdownFinished)
            {
                SafeFileLog("Application_ThreadException during shutdown: " + e.Exception?.ToString());
                return;
            }

            try
            {
                if (e.Exception.Source == "Rebex.Terminal")
                    return;

                if (Mvx.IoCProvider == null)
                {
                    SafeFileLog("Application_ThreadException pre-IoC: " + e.Exception?.ToString());
                    return;
                }

                IErrorProcessingManager errorsManager = Mvx.IoCProvider.GetSingleton<IErrorProcessingManager>();
                errorsManager.ProcessUnhandledException(e.Exception);
            }
            catch (Exception ex)
            {
                // Fall back: never let the host app die silently
                try { SafeFileLog("Application_ThreadException fallback: " + ex.ToString()); } catch { }
                // Each fallback is wrapped in its own empty catch, so a failure while logging
                // cannot raise a second unhandled exception from inside the handler.
                try { Mvx.IoCProvider?.GetSingleton<ILoggerFactory>()?.CreateLogger<App>()?.LogCritical(string.Format("Fatal error occured {0}", ex)); } catch { }
            }
        }

        private static void SafeFileLog(string text)
        {
            try
            {
                // Writes to CMStartup.log in the user's temp folder. Each line starts with a UTC
                // round-trip ("O") timestamp and the process id, so runs from different processes
                // can be told apart. Any IO error is swallowed.
                var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "CMStartup.log");
                System.IO.File.AppendAllText(path, $"{DateTime.UtcNow:O} [pid {System.Diagnostics.Process.GetCurrentProcess().Id}] {text}{Environment.NewLine}");
            }
            catch { }
        }

        protected override void RegisterSetup()
        {
            this.RegisterSetupType<AppSetup>();
        }

        /// <summary>
        /// MvvmCross receives the raw argument array as its start hint. It may be empty, but it is
        /// never parsed here.
        /// </summary>
        protected override object GetAppStartHint(object hint = null)
        {
            return arguments;
        }

        private void CreateDatabase()
        {
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            arguments = e.Args;

            // Single-instance guard. Named Mutex + OnExit release.
            var identity = System.Security.Principal.WindowsIdentity.GetCurrent();
            var sid = identity.User;
            var sidValue = sid.Value;
            // The user's SID goes into the name, so two different users can each run one instance
            // while the same user gets only one. Without a Global\ prefix, Windows also keeps the
            // name local to the session.
            var mutexName = "ConnectionManager" + sidValue;

            bool isNew;
            // Asks for ownership immediately. isNew is false when another process already created
            // the mutex, and then no ownership is granted.
            myMutex = new System.Threading.Mutex(true, mutexName, out isNew);

            if (!isNew)
            {
                // The second instance drops its handle and exits before logging, windows or IoC
                // are touched, so none of the later startup runs.
                try { myMutex.Dispose(); } catch { }
                myMutex = null;
                Shutdown();
                return;
            }

            // Configure logging BEFORE MainWindow construction so that XAML
            // InitializeComponent failures are captured by log4net.
            try
            {
                XmlConfigurator.Configure();
            }
            catch (Exception ex)
            {
                SafeFileLog("log4net configure failed: " + ex.ToString());
            }

            // Construct MainWindow explicitly so the XAML loads before we attempt anything
            // else; exceptions here surface in the file log.
            try
            {
                MainWindow = new MainWindow();
                // base.OnStartup runs the MvvmCross setup. InitializeAsync resolves every service
                // from Mvx.IoCProvider, so it is started only after this call succeeds.
                base.OnStartup(e);
            }
            catch (Exception ex)
            {
                SafeFileLog("OnStartup pre-IoC failure: " + ex.ToString());
                Shutdown();
                return;
            }

            var commandLine = new CommandLineArguments(arguments);
            // Fire-and-track the async boot sequence.
            _ = InitializeAsync(commandLine);
        }

        /// <summary>
        /// All failures, including any thrown after an await, are caught at the bottom of this
        /// method and end in Shutdown. That is why the discarded task in OnStartup is never
        /// observed.
        /// </summary>
        private async Task InitializeAsync(CommandLineArguments commandLine)
        {
            try
            {
                appSettings = Mvx.IoCProvider.GetSingleton<IAppSettings>();
                var loggerFactory = Mvx.IoCProvider.GetSingleton<ILoggerFactory>();
                log = loggerFactory.CreateLogger<App>();
                // Log files are moved to the app data folder before anything else is logged
                // through log.
                Log4netUtils.UpdateLogFileLocation(appSettings.AppDataFolder);

                // A missing or unparsable LogLevel value leaves the level unchanged. Parsing
                // ignores case, so "debug" and "Debug" both work.
                if (Enum.TryParse<LogLevel>(appSettings.GetConfigValue(GeneralConfigKey.LogLevel, allowNull: true), true, out var logLevel))
                {
                    await Mvx.IoCProvider.GetSingleton<ILogLevelManager>().SetLogLevel(logLevel);
                }

                WatchTheme();

                // Env dump runs off the UI thread — WMI queries can be slow.
                _ = Task.Run(() =>
                {
                    try { LogEnvironmentConditions(); }
                    catch (Exception envEx)
                    {
                        try { log?.LogWarning(envEx, "Env dump failed"); } catch { }
                    }
                });

                // When this returns true, the user has already closed a MessageWindow explaining
                // the conflict.
                if (HasAdminUserConflict())
                {
                    Shutdown();
                    return;
                }

                UpdateTempFolder();
                // Locked mode shows the main window straight away. The splash, the update-feature
                // setting and the update check are all skipped.
                if (commandLine.IsAppInLockedMode)
                {
                    MainWindow.Show();
                    return;
                }

                CreateDatabase();

                // Splash is created on the UI thread (WPF Application context).
                splash = new SplashWindow();
                splash.Show();

                string updaterFeaturesConfig = appSettings.GetConfigValue(GeneralConfigKey.AppUpdateFeatures, false, false);
                // Updates default to enabled. Both a missing value and one that is not "true" or
                // "false" keep this true; only a parsed "false" disables them.
                bool appUpdatesFeaturesEnabled = true;
                if (updaterFeaturesConfig != null)
                {
                    if (Boolean.TryParse(updaterFeaturesConfig.ToString(), out bool newBool))
                        appUpdatesFeaturesEnabled = newBool;
                }

                bool updateCheckResult = false;
                if (appUpdatesFeaturesEnabled)
                {
                    var autoUpdatesWrapper = new AppUpdate(Mvx.IoCProvider.GetSingleton<ILoggerFactory>());
                    // The splash is hidden just before an update dialog appears, so the dialog is
                    // not covered by it.
                    autoUpdatesWrapper.OnBeforeUpdateDialog += AppUpdate_OnBeforeUpdateDialog;
                    updateCheckResult = await autoUpdatesWrapper.CheckUpdate();
                }

                try { splash?.Close(); } catch { }

                // A true result from CheckUpdate shuts the app down instead of showing MainWindow.
                if (!updateCheckResult)
                {
                    MainWindow.Show();
                }
                else
                {
                    Shutdown();
                }
            }
            catch (Exception ex)
            {
                // Final catch-all: surface the failure to the log and shut down cleanly so
                // we never remain a zombie process with no UI.
                SafeFileLog("InitializeAsync failure: " + ex.ToString());
                try { log?.LogCritical(ex, "InitializeAsync failed"); } catch { }
                try { splash?.Close(); } catch { }
                Shutdown();
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            try
            {
                if (myMutex != null)
                {
                    // ReleaseMutex has to run on the thread that took ownership. OnStartup and
                    // OnExit both run on the application thread.
                    try { myMutex.ReleaseMutex(); } catch { }
                    try { myMutex.Dispose(); } catch { }
                    myMutex = null;
                }
            }
            finally
            {
                base.OnExit(e);
            }
        }

        /// <summary>
        /// Reports a conflict only when all of these hold: HKLM has a Path value whose folder
        /// contains the process exe; HKCU also has a Path value; and the running assembly's
        /// location differs from the HKLM exe path, ignoring case. The check is skipped while a
        /// debugger is attached, and any exception counts as no conflict.
        /// </summary>
        bool HasAdminUserConflict()
        {
            try
            {
                log.LogDebug("HasAdminUserConflict starts");
                RegistryKey hklmRegKey = Registry.LocalMachine.OpenSubKey($"SOFTWARE\\{VendorConsts.VendorName}\\{VendorConsts.ApplicationName}");
                if (hklmRegKey != null && !Debugger.IsAttached)
                {
                    string installPathAdminString = hklmRegKey.GetValue("Path") as string;
                    hklmRegKey.Close();
                    if (!string.IsNullOrEmpty(installPathAdminString))
                    {
                        string exePathAdmin = System.IO.Path.Combine(installPathAdminString, $"{VendorConsts.ProcessName}.exe");

                        if (File.Exists(exePathAdmin))
                        {
                            log.LogDebug("HasAdminUserConflict adminExe: " + exePathAdmin);

                            RegistryKey hkcuRegKey = Registry.CurrentUser.OpenSubKey($"SOFTWARE\\{VendorConsts.VendorName}\\{VendorConsts.ApplicationName}");
                            if (hkcuRegKey != null)
                            {
                                string installPathUserString = hkcuRegKey.GetValue("Path") as string;
                                hkcuRegKey.Close();
                                if (installPathUserString != null)
                                {
                                    string exePathUser = System.IO.Path.Combine(installPathUserString, $"{VendorConsts.ProcessName}.exe");
                                    log.LogDebug("HasAdminUserConflict userExe: " + exePathUser);

                                    string currentExePath = Assembly.GetExecutingAssembly().Location;
                                    log.LogDebug("HasAdminUserConflict currentExe: " + currentExePath);

                                    if (String.Compare(currentExePath, exePathAdmin, StringComparison.InvariantCultureIgnoreCase) != 0)
                                    {
                                        (new MessageWindow($"Dratanor Connection Manager is already installed for all users on this computer. Please open the existing installation or contact your IT administrator{Environment.NewLine}{Environment.NewLine}System wide installation found at:{Environment.NewLine}{exePathAdmin}", "Close")).ShowDialog();
                                        log.LogDebug("HasAdminUserConflict ends. True");
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
                log.LogDebug("HasAdminUserConflict ends. False");
                return false;
            }
            catch (Exception ex)
            {
                log.LogDebug("HasAdminUserConflict exception. " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Adds a second launcher folder when the single configured one ends in a segment equal to
        /// this process's session id. Example: with folder C:\Temp\2\&lt;launcher name&gt; and
        /// session 2, folderPart is C:\Temp\2, its last character matches "2", and
        /// C:\Temp\&lt;launcher name&gt; is added. A path shorter than the launcher name makes
        /// Substring throw, which the empty catch absorbs.
        /// </summary>
        void UpdateTempFolder()
        {
            try
            {
                //Checking if RDP session. Need to take the sessionId and check if it is a part of the folder name 
                log.LogDebug("Temp folder update started...");
                if (appSettings.ExternalLauncherFolders.Count == 1)
                {
                    int sessionId = Process.GetCurrentProcess().SessionId;
                    log.LogDebug("Remote session: " + sessionId);
                    string currentTempFolder = appSettings.ExternalLauncherFolders[0];
                    log.LogDebug("Current temp folder: " + currentTempFolder);

                    string folderPart = currentTempFolder.Substring(0, currentTempFolder.Length - ExternalLauncherDefines.ExternalLauncherFolderName.Length - 1);
                    // Confirms that the last path segment really is the launcher folder name
                    // before trimming it off.
                    if (currentTempFolder == Path.Combine(folderPart, ExternalLauncherDefines.ExternalLauncherFolderName))
                    {
                        string sessionIdStr = sessionId.ToString();
                        if (sessionIdStr == folderPart.Substring(folderPart.Length - sessionIdStr.Length))
                        {
                            string newFolder = currentTempFolder.Substring(0, folderPart.Length - sessionIdStr.Length - 1);
                            newFolder = Path.Combine(newFolder, ExternalLauncherDefines.ExternalLauncherFolderName);

                            appSettings.ExternalLauncherFolders.Add(newFolder);
                            log.LogDebug("New temp folder: " + newFolder);
                        }
                    }
                }
            }
            catch { }
            log.LogDebug("Temp folder update ended...");
        }

        /// <summary>
        /// Runs on a thread-pool thread started by InitializeAsync and only writes log lines. The
        /// two WMI queries log CPU and OS properties, then the role and registry-access checks
        /// follow.
        /// </summary>
        private void LogEnvironmentConditions()
        {
            log.LogInformation("Application version - " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
            ManagementObjectSearcher searcherExtendedOperatingSystem = new ManagementObjectSearcher("select * from Win32_Processor");
            foreach (ManagementObject mngObj in searcherExtendedOperatingSystem.Get())
            {
                MngObjectPropertyInfo(log, mngObj, "Name");
                MngObjectPropertyInfo(log, mngObj, "DeviceID");
                MngObjectPropertyInfo(log, mngObj, "Manufacturer");
                MngObjectPropertyInfo(log, mngObj, "CurrentClockSpeed");
                MngObjectPropertyInfo(log, mngObj, "Caption");
                MngObjectPropertyInfo(log, mngObj, "NumberOfCores");
                MngObjectPropertyInfo(log, mngObj, "NumberOfEnabledCore");
                MngObjectPropertyInfo(log, mngObj, "NumberOfLogicalProcessors");
                MngObjectPropertyInfo(log, mngObj, "Architecture");
                MngObjectPropertyInfo(log, mngObj, "Family");
                MngObjectPropertyInfo(log, mngObj, "ProcessorType");
                MngObjectPropertyInfo(log, mngObj, "Characteristics");
                MngObjectPropertyInfo(log, mngObj, "AddressWidth");
            }

            ManagementObjectSearcher searcherOperatingSystem = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem");
            foreach (ManagementObject mngObj in searcherOperatingSystem.Get())
            {
                MngObjectPropertyInfo(log, mngObj, "Version", "Version OS: {0}");
                MngObjectPropertyInfo(log, mngObj, "BuildNumber", "Build number: {0}");
                // WMI reports these Win32_OperatingSystem memory sizes in kilobytes, which is why
                // the formats say KB.
                MngObjectPropertyInfo(log, mngObj, "TotalVisibleMemorySize", "Total Visible Memory: {0} KB");
                MngObjectPropertyInfo(log, mngObj, "FreePhysicalMemory", "Free Physical Memory: {0} KB");
                MngObjectPropertyInfo(log, mngObj, "TotalVirtualMemorySize", "Total Virtual Memory: {0} KB");
                MngObjectPropertyInfo(log, mngObj, "FreeVirtualMemory", "Free Virtual Memory: {0} KB");
            }

            CheckRole();
            ChecklocalMachineRegistry(false);
            ChecklocalMachineRegistry(true);
        }

        void CheckRole()
        {
            try
            {
                WindowsIdentity identity = WindowsIdentity.GetCurrent();
                WindowsPrincipal principal = new WindowsPrincipal(identity);
                var isAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);

                log.LogInformation("User has admin role: " + isAdmin.ToString());
            }
            catch (Exception ex)
            {
                log.LogInformation(ex, "User role check failed");
            }
        }

        /// <summary>
        /// Opening the key read-only and then writable records in the log whether the user can read
        /// and whether they can write the HKLM AdminConfig key. A SecurityException is logged as no
        /// access.
        /// </summary>
        void ChecklocalMachineRegistry(bool writable)
        {
            try
            {
                string rolefile = $"SOFTWARE\\{VendorConsts.VendorName}\\{VendorConsts.ApplicationName}\\AdminConfig";
                RegistryKey regKey = Registry.LocalMachine.OpenSubKey(rolefile, writable);
                regKey.Dispose();
                log.LogInformation("HKLM. Writable: " + writable.ToString() + ". User has access");
            }
            catch (System.Security.SecurityException)
            {
                log.LogInformation("HKLM. Writable: " + writable.ToString() + ". User has no access");
            }
            catch (Exception ex) 
            {
                log.LogInformation(ex, "HKLM. Writable: " + writable.ToString() + ". Error");
            }
        }

        void MngObjectPropertyInfo(ILogger<App> log, ManagementObject obj, string propertyName)
        {
            MngObjectPropertyInfo(log, obj, propertyName, null);
        }

        /// <summary>
        /// With no format, the line becomes "&lt;property&gt;  -  &lt;value&gt;". A
        /// ManagementException, for example for a property the WMI class lacks, is silently skipped
        /// so the other properties still get logged.
        /// </summary>
        void MngObjectPropertyInfo(ILogger<App> log, ManagementObject obj, string propertyName, string format)
        {
            try
            {
                format = string.IsNullOrEmpty(format) ? propertyName + "  -  {0}" : format;
                log.LogInformation(String.Format(format, obj[propertyName]));
            }
            catch (ManagementException)
            {
            }
        }

        public void WatchTheme()
        {           
            WindowsTheme theme = GetWindowsTheme();
            ApplyTheme(theme);
            WindowsIdentity currentIdentity = WindowsIdentity.GetCurrent();
            
            // The query watches HKEY_USERS\<SID> rather than HKEY_CURRENT_USER, because WMI
            // registry change events do not support the HKEY_CURRENT_USER hive. Backslashes in the
            // key path are doubled because WQL string literals treat a backslash as an escape.
            string query = string.Format(CultureInfo.InvariantCulture,
                @"SELECT * FROM RegistryValueChangeEvent " +
                @"WHERE Hive = 'HKEY_USERS' AND KeyPath = '{0}\\{1}' AND ValueName = '{2}'", currentIdentity.User.Value, RegistryKeyPath.Replace("\\", "\\\\"), RegistryValueName);
            // If the watcher cannot be created or started, the exception is ignored and the theme
            // applied above stays until restart.
            try
            {
                ManagementEventWatcher watcher = new ManagementEventWatcher(query);
                // EventArrived fires on a WMI thread, so the theme is read there and only the
                // resource-dictionary swap is posted to the UI dispatcher.
                watcher.EventArrived += (sender, args) =>
                {
                    var windowsTheme = GetWindowsTheme();
                    Dispatcher.BeginInvoke(new Action(() => ApplyTheme(windowsTheme)));
                };

                watcher.Start();
            }
            catch (Exception)
            {
            }

            GetWindowsTheme();
        }

        /// <summary>
        /// Keeps the invariant that merged dictionary 0 is the colour theme and dictionary 1 is
        /// General.xaml. On the first call, Light and General are added, and then slot 0 is
        /// replaced with the chosen theme.
        /// </summary>
        private void ApplyTheme(WindowsTheme newWindowsTheme)
        {
            var dictionaries = System.Windows.Application.Current.Resources.MergedDictionaries;

            if (dictionaries.Count == 0)
            {
                dictionaries.Add(new ResourceDictionary { Source = new Uri(@"/Themes/Light.xaml", UriKind.Relative) });
                dictionaries.Add(new ResourceDictionary { Source = new Uri(@"/Themes/General.xaml", UriKind.Relative) });
            }

            var path = newWindowsTheme == WindowsTheme.Dark ? @"/Themes/Dark.xaml" : @"/Themes/Light.xaml";
            dictionaries[0] = new ResourceDictionary { Source = new Uri(path, UriKind.Relative) };
        }

        static WindowsTheme GetWindowsTheme()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyPath))
            {
                var registryValueObject = key?.GetValue(RegistryValueName);
                if (registryValueObject == null)
                {
                    return WindowsTheme.Light;
                }

                // AppsUseLightTheme is a DWORD, where 1 means Light and 0 means Dark. A missing
                // key or value also falls back to Light above.
                return (int)registryValueObject > 0 ? WindowsTheme.Light : WindowsTheme.Dark;
            }
        }

        private void AppUpdate_OnBeforeUpdateDialog(object sender, EventArgs e)
        {
            splash.Hide();
        }

        /// <summary>
        /// Handled is set first, so WPF does not terminate the app whatever happens below. The rest
        /// mirrors Application_ThreadException without the Rebex filter.
        /// </summary>
        private void MvxApplication_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            e.Handled = true;

            if (this.Dispatcher == null || this.Dispatcher.HasShutdownStarted || this.Dispatcher.HasShutdownFinished)
            {
                SafeFileLog("DispatcherUnhandled during shutdown: " + e.Exception?.ToString());
                return;
            }

            try
            {
                if (Mvx.IoCProvider == null)
                {
                    SafeFileLog("DispatcherUnhandled pre-IoC: " + e.Exception?.ToString());
                    return;
                }

                IErrorProcessingManager errorsManager = Mvx.IoCProvider.GetSingleton<IErrorProcessingManager>();
                errorsManager.ProcessUnhandledException(e.Exception);
            }
            catch (Exception ex)
            {
                try { SafeFileLog("DispatcherUnhandled fallback: " + ex.ToString()); } catch { }
                try { Mvx.IoCProvider?.GetSingleton<ILoggerFactory>()?.CreateLogger<App>()?.LogCritical(string.Format("Fatal error occured {0}", ex)); } catch { }
            }
        }
    }
}
