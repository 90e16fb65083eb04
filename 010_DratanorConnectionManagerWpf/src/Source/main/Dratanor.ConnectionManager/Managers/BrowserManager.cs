/*
 * Launches external programs: plain URLs through explorer.exe, login URLs through a browser
 * command line read from settings, and RDP sessions through mstsc.exe with a temporary connection
 * file. The constructor takes the settings from its caller and the external launcher manager from
 * the MvvmCross IoC container, so that manager must be registered before this class is built.
 * OpenUrl logs failures and returns, while OpenLoginUrl logs and rethrows, so its callers must
 * handle exceptions. RunExternalApplication does nothing for any app other than mstsc.
 */
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces;
using Microsoft.Extensions.Logging;
using MvvmCross;

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;


namespace Dratanor.ConnectionManager.Wpf.Managers
{
    internal sealed class BrowserManager : IBrowserManager
    {
        /// <summary>
        /// Exact, case-sensitive names compared with the first token of the configured command, so
        /// "Chrome" or a full path to chrome.exe is rejected.
        /// </summary>
        private static string[] allowedBrowsers = new string[] { "chrome", "msedge", "firefox", "explorer" };

        private IExternalLauncherManager externalLauncher;

        private readonly ILogger<BrowserManager> log;

        private readonly IAppSettings settings;

        public BrowserManager(ILoggerFactory factory, IAppSettings settings)
        {
            log = factory.CreateLogger<BrowserManager>();
            this.settings = settings;
            this.externalLauncher = Mvx.IoCProvider.GetSingleton<IExternalLauncherManager>();
        }

        public void OpenUrl(string url)
        {
            try
            {
                var psi = new ProcessStartInfo();
                psi.FileName = "explorer.exe";
                // Quoting the URL and encoding embedded quotes as %22 keeps it a single argument;
                // a null url gives an empty quoted string.
                psi.Arguments = $"\"{url?.Replace("\"", "%22")}\"";
                psi.UseShellExecute = false;
                psi.CreateNoWindow = true;

                System.Diagnostics.Process.Start(psi);
            }
            catch (System.Exception ex)
            {
                log.LogError(ex, "Error opening external browser");
            }
        }
        
        public void OpenLoginUrl(string url, bool isPHCall = false)
        {
            try
            {
                // Protocol-handler calls continue only when IsCMActiveExternalLauncher reports
                // true; otherwise the method returns after an information log, without throwing.
                if (isPHCall && !externalLauncher.IsCMActiveExternalLauncher())
                {
                    log.LogInformation("CM is not set as default PH, can not proceed");
                    return;
                }

                // EscapeUriString leaves '#' as it is, so it is encoded by hand, e.g. "a b#c"
                // becomes "a%20b%23c".
                string eUrl = Uri.EscapeUriString(url).Replace("#", "%23");
                string commandLine = this.settings.GetConfigValue(Common.Constants.GeneralConfigKey.ExternalBrowser, false);
                // Example: "chrome --new-window %eurl%" gives browserName "chrome", and the step
                // below leaves arguments "--new-window %eurl%".
                string browserName = commandLine.Trim().Split(' ').FirstOrDefault();

                if (!allowedBrowsers.Contains(browserName))
                {
                    throw new Exception($"Invalid 'ExternalBrowser' configuration. The configured browser '{browserName}' is not supported.");
                }

                if (commandLine.Contains("&"))
                {
                    throw new Exception($"Invalid 'ExternalBrowser' configuration. The external browser command contains unsafe characters, '&'.");
                }

                string arguments = commandLine.Trim().Substring(browserName.Length).Trim();
                // %url% receives the raw URL with only double quotes encoded and %eurl% the
                // escaped form; a command with neither placeholder starts the browser without the
                // URL.
                arguments = arguments.Replace("%url%", url.Replace("\"", "%22"));
                arguments = arguments.Replace("%eurl%", eUrl);

                var psi = new ProcessStartInfo();
                psi.FileName = browserName;
                psi.Arguments = arguments;
                psi.UseShellExecute = true;

                System.Diagnostics.Process.Start(psi);
            }
            catch (System.Exception ex)
            {
                log.LogError(ex, "Error opening external browser");
                throw;
            }
        }

        public async Task RunExternalApplication(string app, string args)
        {
            // The comparison ignores case, so "MSTSC" also matches.
            if (app.ToLowerInvariant().Equals("mstsc"))
            {
                string rdpContent = args; 

                if (string.IsNullOrWhiteSpace(rdpContent))
                {
                    // Logging does not stop the method; the file is still written and launched.
                    log.LogError("RDP content cannot be empty");
                }

                // A GUID in "N" format gives each launch its own file name, so overlapping
                // launches do not overwrite each other's file.
                string tempFilePath = Path.Combine(Path.GetTempPath(), $"temp_rdp_{Guid.NewGuid():N}.rdp");

                try
                {
                    System.IO.File.WriteAllText(tempFilePath, rdpContent);

                    var psi = new ProcessStartInfo
                    {
                        FileName = "mstsc.exe",
                        Arguments = $"\"{tempFilePath}\"",
                        UseShellExecute = false,
                        CreateNoWindow = true
                    };
                    // Disposing the Process after the 3-second wait releases only the handle;
                    // mstsc keeps running.
                    using (Process.Start(psi))
                    {
                        await Task.Delay(3000); // Wait for 3 seconds for mstsc.exe to launch
                    }
                }
                finally
                {
                    try
                    {
                        // Only Cleanup - Wait 5 seconds before deleting the rdp file
                        await Task.Delay(5000);
                        // Deletion happens about 8 seconds after launch; a delete failure is only
                        // logged, while write or start failures still reach this cleanup and then
                        // propagate to the caller.
                        if (System.IO.File.Exists(tempFilePath))
                        {
                            System.IO.File.Delete(tempFilePath);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Log if we cannot delete the rdp file
                        log.LogError("Failed to delete tmp rdp file - " + tempFilePath + ", " + ex.Message);
                    }

                }
            }
        }
    }
}
