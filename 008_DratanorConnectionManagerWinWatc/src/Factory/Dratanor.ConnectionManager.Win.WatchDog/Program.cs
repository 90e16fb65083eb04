/*
 * Entry point of the watchdog. It finds the process to guard and, if that process is named
 * Dratanor.ConnectionManager, checks every 100 ms whether it has exited, then has ProcessMonitor
 * kill the descendants it recorded. The guarded process comes from a PID in the first argument.
 * When that argument is absent or invalid, or names another process, the watchdog's own parent
 * process is used instead.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Threading.Tasks;

namespace Dratanor.ConnectionManager.Win.WatchDog
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                bool isFromArguments = false;
                try
                {
                    if (args != null && args.Length > 0
                        && !string.IsNullOrEmpty(args[0]))
                    {
                        var process = Process.GetProcessById(Convert.ToInt32(args[0]));
                        if (process.ProcessName == "Dratanor.ConnectionManager")
                        {
                            // Set before waiting, so an exception thrown by Watch is caught below
                            // without falling back to the parent process.
                            isFromArguments = true;
                            Watch(process).Wait();
                            return;
                        }
                    }
                }
                catch
                { }
                if (!isFromArguments)
                {
                    // If the parent has another name, Main returns without watching anything, and
                    // a failed lookup ends in the outer catch.
                    var process = GetParentProcess();
                    if (process.ProcessName == "Dratanor.ConnectionManager")
                    {
                        Watch(process).Wait();
                    }
                }
            }
            catch
            { }
        }

        private static async Task Watch(Process process)
        {
            // The monitor is created before the first exit check, so descendants started from here
            // on are tracked.
            var monitor = new ProcessMonitor(process);
            while (true)
            {
                process.Refresh();
                if (process.HasExited)
                {
                    await monitor.CleanupProcesses();
                    break;
                }
                await Task.Delay(100);
            }
        }

        private static Process GetParentProcess()
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(
                String.Format("SELECT * FROM Win32_Process WHERE ProcessId={0}",
                    Process.GetCurrentProcess().Id)))
            {
                // Looks up the watchdog's own Win32_Process entry through WMI and opens its
                // ParentProcessId; if that parent has already exited, GetProcessById throws and
                // Main's outer catch ends the program.
                return Process.GetProcessById(Convert.ToInt32(searcher.Get()
                    .OfType<ManagementObject>()
                    .FirstOrDefault()["ParentProcessId"]));
            }
        }
    }
}
