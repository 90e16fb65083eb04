/*
 * Turns system process creation and deletion into OnProcessStarted and OnProcessStopped events,
 * using two WMI event watchers on the local CIMV2 namespace. The watchers are set up on a
 * background task, so callers await CheckMonitoringStarted to learn when setup is finished and
 * whether it succeeded. "WITHIN 2" makes WMI poll every 2 seconds, so events can arrive up to that
 * long after the process changes. Each notification is copied into a ProcessEventArgs with ids,
 * name, executable path and session. Stop stops and disposes whichever watchers were created.
 */
using Dratanor.ConnectionManager.Wpf.Models;
using System;
using System.Management;
using System.Threading.Tasks;

namespace Dratanor.ConnectionManager.Wpf.Managers
{
    public sealed class ProcessManager : IProcessManager
    {
        private ManagementEventWatcher processStartWatcher;
        private ManagementEventWatcher processStopWatcher;
        /// <summary>
        /// Completes once with true when both watchers started, or with false if any setup step
        /// threw.
        /// </summary>
        private TaskCompletionSource<bool> monitoringStarted = new TaskCompletionSource<bool>();
        public event EventHandler<ProcessEventArgs> OnProcessStarted;
        public event EventHandler<ProcessEventArgs> OnProcessStopped;

        public ProcessManager()
        {
            Task.Run(() =>
            {
                try
                {
                    string query1 = "SELECT * FROM __InstanceCreationEvent WITHIN 2 WHERE TargetInstance ISA 'Win32_Process'";
                    processStartWatcher = new ManagementEventWatcher(@"\\.\root\CIMV2", query1);
                    processStartWatcher.EventArrived += ProcessStartedEventHandler;
                    processStartWatcher.Start();

                    string query2 = "SELECT * FROM __InstanceDeletionEvent WITHIN 2 WHERE TargetInstance ISA 'Win32_Process'";
                    processStopWatcher = new ManagementEventWatcher(@"\\.\root\CIMV2", query2);
                    processStopWatcher.EventArrived += ProcessStoppedEventHandler;
                    processStopWatcher.Start();
                    monitoringStarted.SetResult(true);
                }
                catch
                {
                    monitoringStarted.SetResult(false);
                }
            });
        }

        public void Stop()
        {
            processStartWatcher?.Stop();
            processStartWatcher?.Dispose();

            processStopWatcher?.Stop();
            processStopWatcher?.Dispose();
        }

        public async Task<bool> CheckMonitoringStarted()
        {
            return await monitoringStarted.Task;
        }

        private void ProcessStoppedEventHandler(object sender, EventArrivedEventArgs e)
        {
            try
            {
                // Exceptions from reading the event or from subscribers are swallowed, so they
                // never reach the watcher's thread.
                OnProcessStopped?.Invoke(this, CreateEventDescription(e));
            }
            catch
            {

            }
        }

        private void ProcessStartedEventHandler(object sender, EventArrivedEventArgs e)
        {
            try
            {
                OnProcessStarted?.Invoke(this, CreateEventDescription(e));
            }
            catch
            {
            }
        }

        private ProcessEventArgs CreateEventDescription(EventArrivedEventArgs e)
        {
            // Properties are read from the Win32_Process instance inside the event.
            // Convert.ToInt32 turns a null value into 0, and ExecutablePath may be null.
            var instance = ((ManagementBaseObject)e.NewEvent.Properties["TargetInstance"].Value);
            return new ProcessEventArgs
            {
                ProcessId = Convert.ToInt32(instance.Properties["ProcessId"].Value),
                ParentProcessId = Convert.ToInt32(instance.Properties["ParentProcessId"].Value),
                ProcessName = (string)instance.Properties["Name"].Value,
                ExecutablePath = (string)instance.Properties["ExecutablePath"].Value,
                SessionId = Convert.ToInt32(instance.Properties["SessionId"].Value),
            };
        }
    }
}
