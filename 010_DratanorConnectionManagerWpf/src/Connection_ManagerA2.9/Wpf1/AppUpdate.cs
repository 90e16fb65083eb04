/*
 * Checks for a newer release through AutoUpdater.NET and, when one exists, asks the user in a
 * custom dialog whether to download and run it. CheckUpdate configures the static AutoUpdater,
 * subscribes a one-shot handler, starts the check and then awaits a TaskCompletionSource. The
 * handler completes it with true only after the user accepts and the download succeeds, and with
 * false in every other case. Before the dialog appears, OnBeforeUpdateDialog is raised and
 * IsUpdateAvailable becomes true. After a successful download, the process and watchdog managers
 * are stopped through the MvvmCross container.
 */
using AutoUpdaterDotNET;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Wpf.Managers;
using Dratanor.ConnectionManager.Wpf.Views.Dialogs;
using System;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using MvvmCross;
using Microsoft.Extensions.Logging;
using MvvmCross.Plugin.Messenger;

namespace Dratanor.ConnectionManager.Wpf
{
    public class AppUpdate
    {
        /// <summary>
        /// Turns the event-based AutoUpdater callback into the awaitable result of CheckUpdate; it
        /// is completed once per instance.
        /// </summary>
        private readonly TaskCompletionSource<bool> updateResponseReceived;
        private readonly string updateUrl;
        private readonly ILogger<AppUpdate> log;
        private readonly ILoggerFactory mvxLogProvider;

        private bool _isUpdateAvailable;

        public AppUpdate(ILoggerFactory mvxLogProvider)
        {
            updateResponseReceived = new TaskCompletionSource<bool>();
            // The current tick count is appended as a query string, so each instance requests a
            // different address.
            updateUrl = "https://downloads.example/LatestVersion.xml?" + DateTime.Now.Ticks;
            this.mvxLogProvider = mvxLogProvider;
            log = mvxLogProvider.CreateLogger<AppUpdate>();

            // A non-blank DebugUpdateUrl app setting replaces the default address entirely.
            var debugUpdateUrl = ConfigurationManager.AppSettings["DebugUpdateUrl"];

            if (!string.IsNullOrWhiteSpace(debugUpdateUrl))
            {
                updateUrl = debugUpdateUrl;
            }
        }

        public event EventHandler OnBeforeUpdateDialog;

        public async Task<bool> CheckUpdate() 
        {
            AutoUpdater.UpdateMode = Mode.Normal;
            // These settings live on the static AutoUpdater class, so they apply to the whole
            // process and not just to this instance.
            AutoUpdater.MvxLog = mvxLogProvider.CreateLogger<AutoUpdater>();
            AutoUpdater.UpdateFormSize = new Size(800, 600);
            AutoUpdater.RunUpdateAsAdmin = false;
            AutoUpdater.DownloadPath = Path.GetTempPath();
            AutoUpdater.CheckForUpdateEvent += AutoUpdater_CheckForUpdateEvent1;
            AutoUpdater.Start(updateUrl);

            log.LogInformation("Start check for update from - " + updateUrl);

            return await updateResponseReceived.Task;
        }


        public bool IsUpdateAvailable => _isUpdateAvailable;

        private void AutoUpdater_CheckForUpdateEvent1(UpdateInfoEventArgs args)
        {
            // The handler unsubscribes first, so a later check in the process does not call it
            // again.
            AutoUpdater.CheckForUpdateEvent -= AutoUpdater_CheckForUpdateEvent1;
            // A null argument means no response was received, and the check ends as false.
            if (args == null)
            {
                log.LogInformation("No response");
                updateResponseReceived.SetResult(false);
                return;
            }

            if (!args.IsUpdateAvailable)
            {
                log.LogInformation("No update available");
                updateResponseReceived.SetResult(false);
                return;
            }

            args.ApplicationName = "Connection Manager";
            OnBeforeUpdateDialog?.Invoke(this, null);
            // This is set before the dialog, so it stays true even when the user declines.
            _isUpdateAvailable = true;

            var dialog = new UpdateAvailableDialogView();

            if (!string.IsNullOrWhiteSpace(args.ChangelogURL))
            {
                log.LogInformation("Update available with message - " + args.ChangelogURL);
                // The changelog URL value, when present, is what the dialog shows as its message
                // text.
                dialog.tbMessage.Text = args.ChangelogURL;
            }

            var result = dialog.ShowDialog();

            // The download is attempted only when the dialog returned true; a declined dialog and
            // a failed download both take the else branch.
            if (result.HasValue && result.Value && AutoUpdater.DownloadUpdate(args))
            {
                // Failures when stopping either manager are ignored, so the result is still
                // reported as true.
                try
                {
                    Mvx.IoCProvider.GetSingleton<IProcessManager>().Stop();
                }
                catch
                {
                }

                try
                {
                    Mvx.IoCProvider.GetSingleton<IWatchDogManager>().Stop(true);
                }
                catch
                {
                }

                log.LogInformation("Update downloaded and installer runed");
                updateResponseReceived.SetResult(true);
            }
            else
            {
                log.LogInformation("Update has been canceled by user");
                updateResponseReceived.SetResult(false);
            }
        }
    }
}
