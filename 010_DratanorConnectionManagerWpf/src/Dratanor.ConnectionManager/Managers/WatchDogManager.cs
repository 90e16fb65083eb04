/*
 * Launches the companion watchdog executable from this assembly's directory and watches it on a
 * background task. When the watchdog exits, or monitoring ends for any other reason, the
 * application either shuts down or publishes a silent-exit message. It publishes the message when
 * something subscribes to that message, and shuts down otherwise. Stop cancels the monitoring and
 * can also kill the watchdog.
 */
using MvvmCross.Plugin.Messenger;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Core.Managers;
using MvvmCross.Localization;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Dratanor.ConnectionManager.Core.Messages;

namespace Dratanor.ConnectionManager.Wpf.Managers
{
    internal sealed class WatchDogManager : IWatchDogManager
    {
        private readonly IMvxMessenger messenger;
        private Task monitorTask;
        private Process process;
        private readonly CancellationTokenSource cancelTokenSource = new CancellationTokenSource();

        public WatchDogManager(IMvxMessenger messenger)
        {
           
            this.messenger = messenger;
        }

        public Task Start()
        {
            // The executable is expected next to this assembly, not in the working directory.
            var path = Path.GetDirectoryName(Assembly.GetAssembly(typeof(WatchDogManager)).Location);
            ProcessStartInfo processStartInfo = new ProcessStartInfo
            {
                FileName = Path.Combine(path, "Dratanor.ConnectionManager.Win.WatchDog.exe"),
            };
            process = Process.Start(processStartInfo);
            monitorTask = StartMonitoring();

            // Returns at once. Monitoring continues in monitorTask.
            return Task.FromResult(0);

        }

        private async Task StartMonitoring()
        {
            // The process name is checked after a short delay. If the process has already exited,
            // reading ProcessName throws, and that is caught like the name mismatch.
            await Task.Delay(500);
            try
            {
                if (process.ProcessName != "Dratanor.ConnectionManager.Win.WatchDog")
                {
                    throw new System.Exception("Unable to find watch dog process");
                }

                while (true)
                {
                    // Refresh is needed for HasExited to reflect the current state on each 100 ms
                    // check.
                    process.Refresh();
                    if (process.HasExited)
                    {
                        break;
                    }

                    await Task.Delay(100, cancelTokenSource.Token);
                }
            }
            catch
            {
            }
            finally
            {
                if (!messenger.HasSubscriptionsFor<AppExitInSilentModeMessage>())
                {
                    System.Windows.Application.Current.Shutdown();

                }
                else
                {
                    messenger.Publish(new AppExitInSilentModeMessage(this));
                }
            }
        }

        /// <summary>
        /// Cancels first and awaits the monitor so its final step has run before the watchdog is
        /// optionally killed. Kill failures are ignored.
        /// </summary>
        public async Task Stop(bool stopWatchDogProcess = false)
        {
            cancelTokenSource.Cancel();
            try
            {
                await monitorTask;
            }
            catch
            {
            }

            if (stopWatchDogProcess)
            {
                try
                {
                    process.Kill();
                }
                catch
                {

                }
            }

        }
    }
}
