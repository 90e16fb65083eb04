/*
 * Tracks the process tree that descends from a target process and kills the descendants still
 * running once asked to clean up. Two WMI watchers push process start and stop events into a
 * shared queue. A loop drains that queue every 100 ms and keeps only events from the watchdog's
 * own session. It files each process into allProcesses and runningProcesses depending on whether
 * its parent is the target or an already known descendant. A second loop prunes old records every
 * 10 seconds, and CleanupProcesses stops both loops and the watchers, then kills whatever is still
 * recorded as running.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Threading;
using System.Threading.Tasks;

namespace Dratanor.ConnectionManager.Win.WatchDog
{
    internal sealed class ProcessMonitor
    {
        //Common
        private readonly Process targetProcess;
        private readonly CancellationTokenSource cancelTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Session of the watchdog itself, read once for the type; TryProcessEvents drops events
        /// from any other session.
        /// </summary>
        private static readonly int currentSessionId = Process.GetCurrentProcess().SessionId;

        //ProcessStart and ProcessStop
        private ManagementEventWatcher processStartWatcher;
        private ManagementEventWatcher processStopWatcher;
        private Task processEventsTask;
        private Task cleanupAllProcessesTask;

        /// <summary>
        /// Every known descendant keyed by PID, stopped ones included, so children can still be
        /// matched to their parent and a late start of a stopped process is not counted as running;
        /// entries leave only through TryCleanupAllProcesses.
        /// </summary>
        private ConcurrentDictionary<int, ProcessInfo> allProcesses = new ConcurrentDictionary<int, ProcessInfo>();
        /// <summary>
        /// PIDs and names that CleanupProcesses will try to kill: descendants whose start was seen
        /// and whose stop has not been handled yet.
        /// </summary>
        private ConcurrentDictionary<int, string> runningProcesses = new ConcurrentDictionary<int, string>();
        private ConcurrentQueue<ProcessEvent> queue = new ConcurrentQueue<ProcessEvent>();
        /// <summary>
        /// Events whose parent (for starts) or PID (for stops) was not known yet; retried on later
        /// passes until 30 seconds after receipt, and only read and replaced inside
        /// TryProcessEvents.
        /// </summary>
        private List<ProcessEvent> uncategorized = new List<ProcessEvent>();

        internal struct ProcessEvent
        {
            public int ProcessId;
            public int ParentProcessId;
            public string ProcessName;
            private int _SessionId;
            public bool IsStarted;
            /// <summary>
            /// Local time the event was received, not when the process was created; used to age
            /// events held in uncategorized.
            /// </summary>
            public DateTime CreationTime;
        
            public int SessionId
            {
                get => _SessionId;
                internal set => _SessionId = value;
            }
        }

        internal struct ProcessInfo
        {
            public string Name;
            public DateTime CreationTime;
            public int Id;
            public bool IsStopped;
        }

        public ProcessMonitor(Process process)
        {
            targetProcess = process;
            // WITHIN 2 makes WMI poll every 2 seconds, so events can arrive up to that long after
            // the process started or stopped.
            processStartWatcher = new ManagementEventWatcher("\\\\.\\root\\CIMV2", "SELECT * FROM __InstanceCreationEvent WITHIN 2 WHERE TargetInstance ISA 'Win32_Process'");
            processStartWatcher.EventArrived += ProcessStartedEventHandler;
            processStartWatcher.Start();

            processStopWatcher = new ManagementEventWatcher("\\\\.\\root\\CIMV2", "SELECT * FROM __InstanceDeletionEvent WITHIN 2 WHERE TargetInstance ISA 'Win32_Process'");
            processStopWatcher.EventArrived += ProcessStoppedEventHandler;
            processStopWatcher.Start();

            // Both loops start after the watchers are running and share cancelTokenSource with
            // CleanupProcesses.
            processEventsTask = StartProcessEvents();
            cleanupAllProcessesTask = StartCleanupAllProcessesTask();
        }

        public async Task CleanupProcesses()
        {
            // Cancelling makes Task.Delay in both loops throw OperationCanceledException, which
            // each loop catches, so the awaits below complete instead of waiting forever.
            cancelTokenSource.Cancel();
            try
            {
                await processEventsTask;
                await cleanupAllProcessesTask;
                // Any failure in this block is swallowed so the kill pass below still runs.
                if (processStartWatcher != null)
                {
                    processStartWatcher.Stop();
                    processStartWatcher.Dispose();
                }
                if (processStopWatcher != null)
                {
                    processStopWatcher.Stop();
                    processStopWatcher.Dispose();
                }
            }
            catch
            { }
            // Snapshot of the keys; a process already gone makes GetProcessById throw, which is
            // ignored for that PID only.
            var ids = runningProcesses.Keys.ToList();
            foreach (var id in ids)
            {
                try
                {
                    Process process = Process.GetProcessById(id);
                    var processName = process.ProcessName;
                    if (!process.HasExited)
                    {
                        process.Kill();
                    }
                }
                catch
                { }
            }
        }

        private void ProcessStoppedEventHandler(object sender, EventArrivedEventArgs e)
        {
            try
            {
                queue.Enqueue(CreateEventDescription(e));
            }
            catch
            { }
        }

        private void ProcessStartedEventHandler(object sender, EventArrivedEventArgs e)
        {
            try
            {
                var processEvent = CreateEventDescription(e);
                processEvent.IsStarted = true;
                queue.Enqueue(processEvent);
            }
            catch
            { }
        }

        private ProcessEvent CreateEventDescription(EventArrivedEventArgs e)
        {
            // For both creation and deletion events TargetInstance holds the Win32_Process data
            // with PID, parent PID, name and session.
            ManagementBaseObject result = (ManagementBaseObject)e.NewEvent.Properties["TargetInstance"].Value;
            // IsStarted stays false here; only the start handler sets it.
            var processEvent = new ProcessEvent()
            {
                ProcessId = Convert.ToInt32(result.Properties["ProcessId"].Value),
                ParentProcessId = Convert.ToInt32(result.Properties["ParentProcessId"].Value),
                ProcessName = (string)result.Properties["Name"].Value,
                SessionId = Convert.ToInt32(result.Properties["SessionId"].Value),
                CreationTime = DateTime.Now
            };
            return processEvent;
        }

        private async Task StartCleanupAllProcessesTask()
        {
            try
            {
                while (true)
                {
                    TryCleanupAllProcesses();
                    // One pass every 10 seconds; cancellation ends the loop through the caught
                    // exception.
                    await Task.Delay(10000, cancelTokenSource.Token);
                }
            }
            catch (OperationCanceledException)
            { }
        }

        private void TryCleanupAllProcesses()
        {
            try
            {
                allProcesses.Values.ToList().ForEach(p =>
                {
                    // Entries still in runningProcesses are never pruned; any other entry goes
                    // once its record is over 30 seconds old, e.g. recorded at t=0 it is removed
                    // by the first pass after t=30 s, which with the 10-second period is at most
                    // about t=40 s.
                    if (!runningProcesses.ContainsKey(p.Id))
                    {
                        if (DateTime.UtcNow.Subtract(p.CreationTime).TotalSeconds > 30)
                        {
                            allProcesses.TryRemove(p.Id, out ProcessInfo v);
                        }
                    }
                });
            }
            catch
            { }
        }

        private async Task StartProcessEvents()
        {
            try
            {
                while (true)
                {
                    TryProcessEvents();
                    await Task.Delay(100, cancelTokenSource.Token);
                }
            }
            catch (OperationCanceledException)
            { }
        }

        private void TryProcessEvents()
        {
            try
            {
                var processes = new List<ProcessEvent>();
                while (queue.TryDequeue(out ProcessEvent result))
                {
                    // Events from other sessions are dropped at once and never retried.
                    if (currentSessionId == result.SessionId)
                    {
                        processes.Add(result);
                    }
                }
                var now = DateTime.Now;
                // Retried events keep their original receipt time, so one received at t=0 is still
                // retried at t=29.9 s and discarded for good from t=30 s.
                processes.AddRange(uncategorized.Where(p => now.Subtract(p.CreationTime).TotalSeconds < 30));
                // false sorts before true, so every stop event in the batch is handled before
                // every start event, each group oldest first.
                processes = processes.OrderBy(p => p.IsStarted).ThenBy(p => p.CreationTime).ToList();
                // Rebuilt from scratch; only events that fail again below are carried into the
                // next pass.
                uncategorized = new List<ProcessEvent>();

                processes.ForEach(processEvent =>
                {
                    if (processEvent.IsStarted)
                    {
                        // A start counts as a descendant when its parent is the target itself or
                        // any process already in allProcesses, so the tree is followed one level
                        // at a time as parents get recorded.
                        if (processEvent.ParentProcessId == targetProcess.Id || allProcesses.ContainsKey(processEvent.ParentProcessId))
                        {
                            if (allProcesses.TryGetValue(processEvent.ProcessId, out ProcessInfo processInfo))
                            {
                                // A stop already handled for this PID leaves IsStopped set, so the
                                // process is not marked running.
                                if (!processInfo.IsStopped)
                                {
                                    runningProcesses[processEvent.ProcessId] = processEvent.ProcessName;
                                }
                            }
                            else
                            {
                                allProcesses[processEvent.ProcessId] = CreateProcessInfo(processEvent, false);
                                runningProcesses[processEvent.ProcessId] = processEvent.ProcessName;
                            }
                        }
                        else
                        {
                            // Parent not known yet, for example because the parent's own start is
                            // still queued or uncategorized; retried next pass.
                            uncategorized.Add(processEvent);
                        }
                    }
                    else
                    {
                        // A stop whose parent is a known descendant is recorded as stopped,
                        // replacing any earlier record, so a start seen later is not counted as
                        // running.
                        if (allProcesses.ContainsKey(processEvent.ParentProcessId))
                        {
                            allProcesses[processEvent.ProcessId] = CreateProcessInfo(processEvent, true);
                        }
                        if (runningProcesses.ContainsKey(processEvent.ProcessId))
                        {
                            runningProcesses.TryRemove(processEvent.ProcessId, out string v);
                        }
                        else
                        {
                            // A stop for a PID not marked running is kept in case its start is
                            // still pending, and retried until it ages out.
                            uncategorized.Add(processEvent);
                        }
                    }
                });
            }
            catch
            { }
        }

        private ProcessInfo CreateProcessInfo(ProcessEvent result, bool isStopped)
        {
            // CreationTime here is the UTC time of recording, matched against DateTime.UtcNow in
            // TryCleanupAllProcesses, unlike ProcessEvent.CreationTime, which is local time.
            return new ProcessInfo()
            {
                Id = result.ProcessId,
                Name = result.ProcessName,
                CreationTime = DateTime.UtcNow,
                IsStopped = isStopped
            };
        }
    }
}
