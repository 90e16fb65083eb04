/*
 * Wraps the RegUtils calls that read and set the active external launcher, and catches every
 * exception. A failure is logged by its message, and the caller gets a neutral result: an empty
 * list, an empty string, false, or no change. The CM variants recognise this application's
 * launcher by the ProtocolHandler executable name, located beside the running program.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dratanor.ConnectionManager.Wpf.Utils;
using Microsoft.Extensions.Logging;

namespace Dratanor.ConnectionManager.Wpf.Managers
{
    sealed internal class ExternalLauncherManager : IExternalLauncherManager
    {
        private readonly ILogger<ExternalLauncherManager> log;

        public ExternalLauncherManager(ILoggerFactory mvxLogProvider)
        {
            log = mvxLogProvider.CreateLogger<ExternalLauncherManager>();
        }

        public IEnumerable<string> GetAvailableExternalLaunchers()
        {
            List<string> externalLaunchers = new List<string>();
            try
            {
                // ToList runs inside the try, so errors raised while the sequence is enumerated
                // are caught as well.
                externalLaunchers = RegUtils.GetAvailableExternalLaunchers().ToList();
            }
            catch (Exception e)
            {
                log.LogError(e.Message);
            }

            return externalLaunchers;
        }

        public void SetExternalLauncher(string pathToSL)
        {
            try
            {
                RegUtils.SetActiveLauncherForCurrentUser(pathToSL);
            }
            catch (Exception e)
            {
                log.LogError(e.Message);
            }
        }

        public string GetActiveExternalLauncher()
        {
            var activeLauncher = string.Empty;
            try
            {
                activeLauncher = RegUtils.GetActiveSL();
            }
            catch (Exception e)
            {
                log.LogError(e.Message);
            }

            return activeLauncher;
        }

        public bool IsCMActiveExternalLauncher()
        {
            var cmIsActiveSL = false;
            try
            {
                var activeSL = RegUtils.GetActiveSL();
                // Matches the executable name as a substring anywhere in the stored text; a null
                // result from GetActiveSL throws here and ends as false.
                cmIsActiveSL = activeSL.Contains("Dratanor.ConnectionManager.Win.ProtocolHandler.exe");
            }
            catch (Exception e)
            {
                log.LogError(e.Message);
            }

            return cmIsActiveSL;
        }

        public void SetCMActiveExternalLauncher()
        {
            try
            {
                // The handler is expected in the same folder as the current process's main
                // executable.
                var pathToCM = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName), "Dratanor.ConnectionManager.Win.ProtocolHandler.exe");
                // Both the path and the %1 argument are wrapped in double quotes, giving text like
                // "C:\Apps\Dratanor.ConnectionManager.Win.ProtocolHandler.exe" "%1". The quotes
                // keep a path that contains spaces in one piece.
                var cmLauncher = "\"" + pathToCM + "\" " + "\"" + "%1" + "\"";

                RegUtils.SetActiveLauncherForCurrentUser(cmLauncher);
            }
            catch (Exception e)
            {
                log.LogError(e.Message);
            }
        }
    }
}
