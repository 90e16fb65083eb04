// Stand-in for AutoUpdaterDotNET (AutoUpdater.NET, a fork with an MvxLog member): the members 010's AppUpdate
// calls. Start reads the AutoUpdater.NET XML (<item><version/><url/><changelog/></item>) from the given URL,
// compares its version with the running program's and raises CheckForUpdateEvent on the caller's thread; DownloadUpdate downloads
// the installer into DownloadPath and starts it.
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.Extensions.Logging;

namespace AutoUpdaterDotNET
{
    public enum Mode
    {
        Normal,
        Forced,
        ForcedDownload
    }

    public delegate void CheckForUpdateEventHandler(UpdateInfoEventArgs args);

    public class UpdateInfoEventArgs : EventArgs
    {
        public bool IsUpdateAvailable { get; set; }
        public string ApplicationName { get; set; }
        public string ChangelogURL { get; set; }
        public string DownloadURL { get; set; }
        public Version CurrentVersion { get; set; }
        public Version InstalledVersion { get; set; }
    }

    public class AutoUpdater
    {
        private static readonly HttpClient Http = new HttpClient();

        public static Mode UpdateMode { get; set; }
        public static ILogger MvxLog { get; set; }
        public static Size UpdateFormSize { get; set; }
        public static bool RunUpdateAsAdmin { get; set; }
        public static string DownloadPath { get; set; }

        public static event CheckForUpdateEventHandler CheckForUpdateEvent;

        public static void Start(string appCast)
        {
            // the event is raised on the caller's thread (the UI thread when called from it)
            var context = SynchronizationContext.Current;
            Task.Run(async () =>
            {
                UpdateInfoEventArgs args = null;
                try
                {
                    var xml = XDocument.Parse(await Http.GetStringAsync(appCast));
                    var item = xml.Root;
                    var installed = (Assembly.GetEntryAssembly() ?? typeof(AutoUpdater).Assembly).GetName().Version;
                    var current = Version.Parse(((string)item.Element("version")).Trim());
                    args = new UpdateInfoEventArgs
                    {
                        CurrentVersion = current,
                        InstalledVersion = installed,
                        DownloadURL = ((string)item.Element("url"))?.Trim(),
                        ChangelogURL = ((string)item.Element("changelog"))?.Trim(),
                        IsUpdateAvailable = current > installed
                    };
                }
                catch (Exception ex)
                {
                    MvxLog?.LogError(ex, "Update check failed");
                }

                if (context != null)
                    context.Post(_ => CheckForUpdateEvent?.Invoke(args), null);
                else
                    CheckForUpdateEvent?.Invoke(args);
            });
        }

        public static bool DownloadUpdate(UpdateInfoEventArgs args)
        {
            try
            {
                var uri = new Uri(args.DownloadURL);
                var fileName = Path.Combine(DownloadPath ?? Path.GetTempPath(), Path.GetFileName(uri.LocalPath));
                using (var source = Http.GetStreamAsync(uri).GetAwaiter().GetResult())
                using (var target = File.Create(fileName))
                {
                    source.CopyTo(target);
                }

                var startInfo = new ProcessStartInfo(fileName) { UseShellExecute = true };
                if (RunUpdateAsAdmin)
                    startInfo.Verb = "runas";
                Process.Start(startInfo);
                return true;
            }
            catch (Exception ex)
            {
                MvxLog?.LogError(ex, "Update download failed");
                return false;
            }
        }
    }
}
