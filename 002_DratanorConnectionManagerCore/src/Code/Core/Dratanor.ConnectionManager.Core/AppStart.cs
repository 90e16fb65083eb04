/*
 * Runs MvvmCross application startup. Command-line options are first written into the app
 * settings, then a default auto-reauthenticate value is filled in if none exists, the watchdog
 * manager is started and awaited, and the main view model is shown. Settings and services are
 * resolved from the MvvmCross IoC container at each use rather than injected, so they must be
 * registered before startup runs.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using MvvmCross;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.Messages;
using Dratanor.ConnectionManager.Core.Utils;
using Dratanor.ConnectionManager.Core.ViewModels;

namespace Dratanor.ConnectionManager.Core
{
    public class AppStart : MvxAppStart
    {
        private readonly bool _isAppInSilentLockMode = false;
        private readonly IMvxMessenger _mvxMessenger = null;

        public AppStart(IMvxApplication application, IMvxNavigationService navigationService, IMvxMessenger messenger) : base(application,
            navigationService)
        {
            _mvxMessenger = messenger;

            // Sets the process-wide allowed TLS versions for ServicePointManager-based
            // connections, so it affects every later request in the app, not just this class.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls |
                                                              System.Net.SecurityProtocolType.Tls11 |
                                                              System.Net.SecurityProtocolType.Tls12;
        }

        protected override async Task<object> ApplicationStartup(object hint = null)
        {
            // The hint is cast to a string array, and any other hint type becomes null. This must
            // run before GenerateAutoLockOption so that a command-line auto-reauthenticate value
            // is kept instead of being replaced by the default.
            ProcessCommandLine(hint as string[]);

            GenerateAutoLockOption();

            await Mvx.IoCProvider.Resolve<IWatchDogManager>().Start();

            return base.ApplicationStartup(hint);
        }

        protected override async Task NavigateToFirstViewModel(object hint = null)
        {
            var navigationSuccess = await this.NavigationService.Navigate<MainViewModel>();

            if (_isAppInSilentLockMode)
            {
                _mvxMessenger.Publish(new AppExitInSilentModeMessage(this), false);
            }
        }

        void GenerateAutoLockOption()
        {
            var appSettings = Mvx.IoCProvider.Resolve<IAppSettings>();

            // Fills the value only when it is null or empty, so a saved or command-line value is
            // never overwritten.
            if (String.IsNullOrEmpty(appSettings.AutoReauthenticate))
            {
                appSettings.AutoReauthenticate = LauncherUtilities.GetAutoLockEnumBasedOnValue(1);
            }
        }

        /// <summary>
        /// Processes any command line invocations of CM
        /// </summary>
        void ProcessCommandLine(string[] args)
        {
            CommandLineArguments cmdLineArgs = new CommandLineArguments(args);
            var appSettings = Mvx.IoCProvider.Resolve<IAppSettings>();
            var oneTimeLaunchOptions = Mvx.IoCProvider.Resolve<IOneTimeLaunchOptionsManager>();

            // Each option changes a setting only when it is present, and absent options leave the
            // stored settings as they are.
            if (cmdLineArgs.IsAppInLockedMode)
            {
                appSettings.ApplicationMode = ApplicationMode.Locked;
            }

            if (!String.IsNullOrEmpty(cmdLineArgs.ChangeLocalStoragePath))
            {
                appSettings.AppDataFolder = cmdLineArgs.ChangeLocalStoragePath;
            }

            if (!String.IsNullOrEmpty(cmdLineArgs.AutoReauthenticate))
            {
                appSettings.AutoReauthenticate = cmdLineArgs.AutoReauthenticate;
            }
        }
    }
}
