/*
 * Tracks the process tree started from one launched program, plus any separately named
 * "additional" programs, in the current Windows session, and can kill what is still running.
 * StartProcess first waits for the process-event source, then subscribes to it and starts two
 * background loops before launching the program. Event handlers only enqueue start and stop
 * notices. A 100 ms loop drains the queue and sorts each process into the launched or additional
 * maps. A 10 s loop prunes old stopped entries. StopProcess cancels both loops through the shared
 * token, unsubscribes, and kills the launched-tree processes that are still marked running.
 */
using Dratanor.ConnectionManager.Wpf.Models;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;

namespace Dratanor.ConnectionManager.Wpf.Managers
{
    public sealed class LaunchedProcessManager : ILaunchedProcessManager
    {
        private const int MaxProcessRefreshAttempts = 10;
        private readonly IProcessManager processManager;
        private readonly ILogger<LaunchedProcessManager> log;
        /// <summary>
        /// Session of this application. Events from processes in other sessions are dropped when
        /// the queue is drained.
        /// </summary>
        private static readonly int currentSessionId = Process.GetCurrentProcess().SessionId;
        /// <summary>
        /// Lower-cased file names, with and without extension, built by PreprocessProcessNames.
        /// StartProcess sets this before any code that reads it runs.
        /// </summary>
        private List<string> additionalProcessesToRecord;
        /// <summary>
        /// Every process attributed to the launched tree, including stopped ones. Keeping stopped
        /// ones lets later children still find their parent id.
        /// </summary>
        private ConcurrentDictionary<int, ProcessInfo> allProcesses = new ConcurrentDictionary<int, ProcessInfo>();
        /// <summary>
        /// Subset of the launched tree still believed running, as id to name. StopProcess kills
        /// these.
        /// </summary>
        private ConcurrentDictionary<int, string> runningProcesses = new ConcurrentDictionary<int, string>();
        private ConcurrentDictionary<int, ProcessInfo> allAdditionalProcesses = new ConcurrentDictionary<int, ProcessInfo>();
        private ConcurrentDictionary<int, string> additionalRunningProcesses = new ConcurrentDictionary<int, string>();

        private Process launchedProcess;
        private readonly CancellationTokenSource cancelTokenSource = new CancellationTokenSource();
        private Task processEventsTask;

        /// <summary>
        /// CreationTime is the UTC time the entry was recorded, not the real process start. The
        /// cleanup loop ages entries by it.
        /// </summary>
        internal struct ProcessInfo
        {
            public string Name;
            public DateTime CreationTime;

            public int Id;
            public bool IsStopped;
        }

        /// <summary>
        /// Filled by the event handlers on the event source's threads and drained only by the
        /// TryProcessEvents loop.
        /// </summary>
        private ConcurrentQueue<ProcessEvent> queue = new ConcurrentQueue<ProcessEvent>();
        /// <summary>
        /// Events that matched nothing on their pass, for example a child seen before its parent.
        /// Only the event loop touches this list.
        /// </summary>
        private List<ProcessEvent> uncategorized = new List<ProcessEvent>();
        private Task cleanupAllProcessesTask;

        /// <summary>
        /// IsStarted false means a stop event. CreationTime is local time at enqueue, and
        /// uncategorized events are aged by it.
        /// </summary>
        internal struct ProcessEvent
        {
            public ProcessEventArgs ProcessEventArgs;
            public bool IsStarted;
            public DateTime CreationTime;
        }

        public LaunchedProcessManager(IProcessManager processManager, ILoggerFactory mvxLogProvider)
        {
            this.processManager = processManager;
            this.log = mvxLogProvider.CreateLogger<LaunchedProcessManager>();
        }

        /// <summary>
        /// Builds a new array on every read.
        /// </summary>
        public string[] OneProcessExternalApplications => new [] { "WinSCP" };


        public List<int> GetRunningAdditionalProcesses()
        {
            return additionalRunningProcesses.Keys.ToList();
        }

        public List<int> GetRunningLaunchedProcessesIds()
        {
            return runningProcesses.Keys.ToList();
        }

        public List<string> GetRunningLaunchedProcesses()
        {
            return runningProcesses.Values.ToList();
        }

        /// <summary>
        /// Matches names as case-insensitive substrings of each running additional process name.
        /// One id is added once per matching name, so names "note" and "pad" against "notepad" add
        /// its id twice.
        /// </summary>
        public List<int> GetRunningAdditionalProcessesByName(IEnumerable<string> names)
        {
            var resultList = new List<int>();
            foreach (var additionalProc in additionalRunningProcesses)
            {
                names.ToList().ForEach(n =>
                {
                    if (additionalProc.Value.ToLowerInvariant().Contains(n.ToLowerInvariant()))
                    {
                        resultList.Add(additionalProc.Key);
                    }
                });
            }
            return resultList;
        }

        public async Task<Process> StartProcess(ProcessStartInfo processStartInfo, List<string> additionalProcessesToRecord)
        {
            // Waits until the event source has finished setting up, whether or not that setup
            // succeeded.
            await processManager.CheckMonitoringStarted();

            this.additionalProcessesToRecord = PreprocessProcessNames(additionalProcessesToRecord);

            // Subscribing and starting the loops before Process.Start lets the launched program's
            // own start event be queued and matched once launchedProcess is set.
            SubscribeProcessManagerEvents();

            processEventsTask = StartProcessEvents();
            cleanupAllProcessesTask = StartCleanupAllProcessesTask();
            // Records matching programs that are already running, since no start event will arrive
            // for them.
            ProcessRunningAdditionalProcesses();

            launchedProcess = Process.Start(processStartInfo);

            return launchedProcess;
        }

        private async Task StartCleanupAllProcessesTask()
        {
            try
            {
                while (true)
                {
                    TryCleanupAllProcesses();
                    await Task.Delay(10000, cancelTokenSource.Token);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Runs every 10 s. It removes an entry that is no longer running once it has been recorded
        /// for more than 30 s. An entry recorded at t=0 and stopped at t=5 is removed on the first
        /// pass after t=30. Running entries are never pruned.
        /// </summary>
        private void TryCleanupAllProcesses()
        {
            try
            {
                allProcesses.Values.ToList().ForEach(p =>
                {
                    if (!runningProcesses.ContainsKey(p.Id))
                    {
                        if (DateTime.UtcNow.Subtract(p.CreationTime).TotalSeconds > 30)
                        {
                            allProcesses.TryRemove(p.Id, out ProcessInfo __);
                        }
                    }
                });

                allAdditionalProcesses.Values.ToList().ForEach(p =>
                {
                    if (!additionalRunningProcesses.ContainsKey(p.Id))
                    {
                        if (DateTime.UtcNow.Subtract(p.CreationTime).TotalSeconds > 30)
                        {
                            allAdditionalProcesses.TryRemove(p.Id, out ProcessInfo __);
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                log.LogError($"Failed to process events {ex}");
            }
        }

        private void ProcessRunningAdditionalProcesses()
        {
            // Passes an empty path, so only the process name is matched. ProcessName carries no
            // extension.
            foreach (var process in Process.GetProcesses().Where(p => p.SessionId == currentSessionId && CheckAdditionalProcess(p.ProcessName, "")))
            {
                allAdditionalProcesses[process.Id] = new ProcessInfo { Id = process.Id, Name = process.ProcessName, CreationTime = DateTime.UtcNow };
                additionalRunningProcesses[process.Id] = process.ProcessName;
            }
        }

        /// <summary>
        /// For each path, adds the lower-cased file name and the same name without extension,
        /// skipping duplicates. "C:\Tools\Foo.EXE" yields "foo.exe" and "foo".
        /// </summary>
        private List<string> PreprocessProcessNames(List<string> additionalProcessesToRecord)
        {
            var result = new List<string>();

            additionalProcessesToRecord.ForEach(path =>
            {
                var file = Path.GetFileName(path).ToLowerInvariant();
                if (!result.Contains(file))
                {
                    result.Add(file);
                }

                file = Path.GetFileNameWithoutExtension(file);
                if (!result.Contains(file))
                {
                    result.Add(file);
                }
            });

            return result;
        }

        private void SubscribeProcessManagerEvents()
        {
            processManager.OnProcessStarted += ProcessManager_OnProcessStarted;
            processManager.OnProcessStopped += ProcessManager_OnProcessStopped;
        }

        private void UnsubscribeProcessManagerEvents()
        {
            processManager.OnProcessStarted -= ProcessManager_OnProcessStarted;
            processManager.OnProcessStopped -= ProcessManager_OnProcessStopped;
        }

        /// <summary>
        /// Handlers only enqueue, so event-source threads never touch the maps directly.
        /// </summary>
        private void ProcessManager_OnProcessStopped(object sender, ProcessEventArgs e)
        {
            queue.Enqueue(new ProcessEvent { ProcessEventArgs = e, CreationTime = DateTime.Now });
        }

        private void ProcessManager_OnProcessStarted(object sender, ProcessEventArgs e)
        {
             queue.Enqueue(new ProcessEvent { ProcessEventArgs = e, IsStarted = true, CreationTime = DateTime.Now });
        }

        private async Task StartProcessEvents()
        {
            try
            {
                while (true)
                {
                    TryProcessEvents();
                    await Task.Delay(100, cancelTokenSource.Token).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Drains the queue, adds back uncategorized events less than 30 s old, and retries them
        /// with the new ones on every 100 ms pass. Sorting by IsStarted puts stop events before
        /// start events, then by enqueue time. When a process's stop and start arrive in the same
        /// batch, the stop is recorded first with IsStopped set. The start then finds IsStopped and
        /// does not mark the process running.
        /// </summary>
        private void TryProcessEvents()
        {
            try
            {
                var processEvents = new List<ProcessEvent>();
                while (queue.TryDequeue(out ProcessEvent r))
                {
                    if (currentSessionId == r.ProcessEventArgs.SessionId)
                    {
                        processEvents.Add(r);
                    }
                }

                var now = DateTime.Now;
                processEvents.AddRange(uncategorized.Where(p => now.Subtract(p.CreationTime).TotalSeconds < 30));
                
                processEvents = processEvents.OrderBy(p => p.IsStarted).ThenBy(p => p.CreationTime).ToList();
                // Cleared before categorizing, so only events that fail again on this pass stay
                // for the next one.
                uncategorized = new List<ProcessEvent>();
                processEvents.ForEach(processEvent =>
                {
                    var result = processEvent.ProcessEventArgs;

                    if (processEvent.IsStarted && launchedProcess != null)
                    {
                        // A process belongs to the launched tree if it is the launched process, a
                        // direct child of it, or a child of any process already recorded in
                        // allProcesses. This extends the tree one generation per event.
                        if (result.ProcessId == launchedProcess.Id || result.ParentProcessId == launchedProcess.Id || allProcesses.ContainsKey(result.ParentProcessId))
                        {

                            if (allProcesses.TryGetValue(result.ProcessId, out var processInfo))
                            {
                                // A stop event already handled for this id keeps it out of the
                                // running map.
                                if (!processInfo.IsStopped)
                                {
                                    runningProcesses[result.ProcessId] = result.ProcessName;
                                }
                            }
                            else
                            {
                                allProcesses[result.ProcessId] = CreateProcessInfo(result, false);
                                runningProcesses[result.ProcessId] = result.ProcessName;
                            }

                            // A launched-tree process can also be an additional one, so it may be
                            // recorded in both map pairs.
                            if (CheckAdditionalProcess(result.ProcessName, result.ExecutablePath))       
                            {
                                allAdditionalProcesses[result.ProcessId] = CreateProcessInfo(result, false);
                                additionalRunningProcesses[result.ProcessId] = result.ProcessName;
                            }
                        }
                        else if (!allProcesses.ContainsKey(result.ProcessId) && (CheckAdditionalProcess(result.ProcessName, result.ExecutablePath) || allAdditionalProcesses.ContainsKey(result.ParentProcessId)))
                        {
                            if (CheckAdditionalProcess(result.ProcessName, result.ExecutablePath) || allAdditionalProcesses.ContainsKey(result.ParentProcessId))
                            {
                                allAdditionalProcesses[result.ProcessId] = CreateProcessInfo(result, false);
                                additionalRunningProcesses[result.ProcessId] = result.ProcessName;
                            }
                        }
                        else
                        {
                            // No parent is known yet. The event is kept so a later pass can retry
                            // it after the parent is recorded.
                            uncategorized.Add(processEvent);
                        }
                    }
                    else
                    {
                        if (result.ProcessId == launchedProcess.Id || allProcesses.ContainsKey(result.ParentProcessId))
                        {
                            // Records the stopped process with IsStopped set, so its children can
                            // still be linked to it and a late start event for it is ignored.
                            allProcesses[result.ProcessId] = CreateProcessInfo(result, true);
                        }

                        var runningStopped = runningProcesses.TryRemove(result.ProcessId, out string __);
                        var additionalRunningStopped = additionalRunningProcesses.TryRemove(result.ProcessId, out __);
                        // A stop for a process not yet marked running is kept for retry, in case
                        // its start event has not been categorized yet.
                        if (!runningStopped && !additionalRunningStopped)
                        {
                            uncategorized.Add(processEvent);
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                log.LogError($"Failed to process events {ex}");
            }
        }

        private ProcessInfo CreateProcessInfo(ProcessEventArgs result, bool isStopped)
        {
            return new ProcessInfo { Id = result.ProcessId, Name = result.ProcessName, CreationTime = DateTime.UtcNow, IsStopped = isStopped };
        }

        /// <summary>
        /// Compares the extension-stripped, lower-cased process name and executable file name
        /// against the preprocessed list. "Foo.exe" becomes "foo", which matches an entry built
        /// from "Foo.EXE". An empty name never matches.
        /// </summary>
        private bool CheckAdditionalProcess(string processName, string path)
        {
            if (string.IsNullOrEmpty(processName))
            {
                return false;
            }
            processName = Path.GetFileNameWithoutExtension(processName);

            if (!string.IsNullOrEmpty(path))
            {
                path = Path.GetFileNameWithoutExtension(path);
            }

            return additionalProcessesToRecord.Contains(processName.ToLowerInvariant())
                || (!string.IsNullOrEmpty(path) && additionalProcessesToRecord.Contains(Path.GetFileName(path).ToLowerInvariant()));
        }

        public async Task StopProcess(bool PreserveClientProcess = false)
        {
            // With PreserveClientProcess set, the method returns at once: the loops keep running,
            // events stay subscribed, and nothing is killed.
            if (PreserveClientProcess)
            {
                return;
            }
               
            cancelTokenSource.Cancel();

            try
            {
                // The loops end on the cancellation above. Unsubscribing only after both finish
                // means no handler runs against a stopped loop.
                await processEventsTask;
                await cleanupAllProcessesTask;
                UnsubscribeProcessManagerEvents();
            }
            catch (Exception ex)
            {
                log.LogError($"Failed to cleanup resources {ex}");
            }

            string processName = null;
            // Only the launched tree is killed. Additional processes are left running. Each kill
            // failure is logged and the loop goes on.
            foreach (var processId in runningProcesses.Keys.ToList())
            {
                try
                {
                    var process = Process.GetProcessById(processId);
                    processName = process.ProcessName;
                    if (!process.HasExited)
                    {
                        log.LogDebug("Process manager-> found running process " + processName + ". Kill it.");
                        process.Kill();
                    }
                }
                catch (Exception ex)
                {
                    log.LogError($"Process manager-> failed to kill process {processName}. Kill it. {ex}");
                }
            }
        }
    }
}
