/*
 * Collects launch requests as string dictionaries and handles each one in turn. Requests arrive
 * either directly through ProcessProtocolUrl or from parameter files that a polling loop finds in
 * the configured folders, and both paths feed one concurrent queue. A second loop drains that
 * queue and screens each request through a parameter allow-list, a domain check, TLS validation
 * and URL approval. It then passes the request to the browser login manager or the session
 * manager, depending on launcher type. Start guards against duplicate loops with an interlocked
 * flag, and Stop cancels the shared token and awaits both loops.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Interfaces.Security;
using Dratanor.ConnectionManager.Common.Managers;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Models.Security;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.ExternalLauncher;
using Microsoft.Extensions.Logging;
using MvvmCross.Base;
using MvvmCross.Navigation;
using CMI = Dratanor.ConnectionManager.Core.Managers.ISessionManager;
namespace Dratanor.ConnectionManager.Core.Managers
{
    using Constants = Dratanor.ConnectionManager.Common.Constants.ExternalLauncherDefines;
    internal class ExternalLauncherManager : IExternalLauncherManager
    {
        public ExternalLauncherManager(
           IAppSettings appSettings,
           CMI sessionManager,
           ILoggerFactory loggerFactory,
           MvvmCross.Base.IMvxJsonConverter mvxJson,
           IConfigurationManager configMngr,
           ITlsValidatonManager iTlsValidationManager,
           ISecretServerUrlApprovalManager iSecretServerUrlApprovalManager,
           IMvxNavigationService mvxNavigationService,
           IDomainValidationManager iDomainValidationManager,
           IBrowserLoginManager iBrowserLoginManager)
        {
            _appSettings = appSettings;
            _sessionManager = sessionManager;
            _mvxJson = mvxJson;
            _configMngr = configMngr;
            _iTlsValidationManager = iTlsValidationManager;
            _iSecretServerUrlApprovalManager = iSecretServerUrlApprovalManager;
            _mvxNavigationService = mvxNavigationService;
            _iDomainValidationManager = iDomainValidationManager;
            _iBrowserLoginManager = iBrowserLoginManager;

            // The logger is the only collaborator built here; every other dependency is stored
            // exactly as injected.
            _logger = loggerFactory.CreateLogger<ExternalLauncherManager>();
        }

        /// <summary>
        /// Null or empty dictionaries are dropped before they reach the queue. Anything else is
        /// queued, and Start is called so the consumer loop exists. Its task is discarded, so the
        /// caller never waits on the loops.
        /// </summary>
        public void ProcessProtocolUrl(Dictionary<string, string> parameters)
        {
            if (parameters == null || parameters.Count == 0)
            {
                return;
            }

            _protocolUrlQueue.Enqueue(parameters);

            // Start processing only if not already started
            _ = Start();
        }

        public Task Start()
        {
            // Atomically moves _isRunning from 0 to 1. Any later caller sees 1 and gets a
            // completed task. The flag stays at 1, so only the first call ever starts the loops.
            if (System.Threading.Interlocked.CompareExchange(
                ref _isRunning, 1, 0) == 1)
            {
                return Task.CompletedTask;
            }

            // The loops run on the thread pool. The returned task finishes once both async methods
            // reach their first pending await, not when they end. Their tasks are kept in fields
            // so Stop can await them.
            return Task.Run(() =>
            {
                _singleInstanceMonitorTask = MonitorSingleInstanceFolder();
                // Folder polling is opt-in. Without this setting, only requests passed to
                // ProcessProtocolUrl are handled.
                if (_appSettings.MonitorProtocolHandlerFolder)
                {
                    _monitorTask = MonitorProtocolHandlerFolder();
                }
            });
        }

        public async Task Stop()
        {
            // Cancelling the shared token interrupts the pending Task.Delay in each loop, which is
            // how both loops learn to exit.
            _cancellationToken.Cancel();

            if (_singleInstanceMonitorTask != null)
                await _singleInstanceMonitorTask.ConfigureAwait(false);

            if (_monitorTask != null)
                await _monitorTask.ConfigureAwait(false);
        }

        private IEnumerable<FileInfo> CurrentProtocolHandlerFiles(string path)
        {
            var dirInfo = new DirectoryInfo(path);
            // Missing folders yield an empty list instead of throwing. The extension test uses
            // ordinal, case-sensitive string equality.
            return dirInfo.Exists ? dirInfo.GetFiles().Where(file => file.Extension == Constants.ExternalLauncherFileExtension).ToList()
                : new List<FileInfo>();
        }

        /// <summary>
        /// Expects a file name of the form "&lt;processId&gt;_&lt;guid&gt;...", for example
        /// "4321_&lt;guid&gt;" with extension. It returns true only when both parts parse and 4321
        /// equals ApplicationProcessId. Parts after the second are ignored, and any exception is
        /// logged and yields false.
        /// </summary>
        private bool IsParameterFileForCurrentProcess(string fullPath)
        {
            bool result = false;
            try
            {
                // Get the file name without extension (to handle .json files too)
                var fileName = Path.GetFileNameWithoutExtension(fullPath);
                // RemoveEmptyEntries keeps leading or doubled underscores from producing empty
                // parts that would shift the process id and GUID positions.
                var parts = fileName.Split("_", StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 2)
                {
                    return false;
                }
                // Try parsing the process id and GUID from the fileName
                var isParsedProcessId = int.TryParse(parts[0], out int processId);
                var isParsedGuid = Guid.TryParse(parts[1], out Guid guid);

                result = isParsedProcessId && isParsedGuid &&
                         _appSettings.ApplicationProcessId == processId;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Cannot validate file path: {FullPath}", fullPath);
            }

            _logger.LogDebug("Is parameter file for current process? file: {FullPath} result {Result}", fullPath, result);
            return result;
        }

        /// <summary>
        /// Single consumer of the queue. It drains every pending request, then sleeps 10 ms.
        /// Requests are handled one at a time, so a request waiting on a user dialog holds back all
        /// later ones.
        /// </summary>
        private async Task MonitorSingleInstanceFolder()
        {
            try
            {
                while (true)
                {
                    while (_protocolUrlQueue.TryDequeue(out var parameters))
                    {
                        try
                        {
                            // Check to see if current launch login is allowed
                            if (await IsLauncherLoginAllowed(parameters))
                            {
                                // Normalize SS Url and figure out launcher type 
                                ProtocolHandlerLauncherSecret? currRequest = AdjustRequestFromProtocolHandlerLauncherSecret(parameters);
                                // Check for domain restrictions
                                if (await _iDomainValidationManager.CheckIsDomainAllowed(currRequest.Url).ConfigureAwait(false))
                                {
                                    // Validate the Url to make sure it is not a bad Url and
                                    // check HTTPS error ignore flag
                                    TlsValidationResult tlsValidationResult = await _iTlsValidationManager.Validate(currRequest.Url).ConfigureAwait(false);
                                    // BypassHttpsErrors from this result is copied onto the
                                    // request in both branches below. This lets the later
                                    // connection repeat the TLS decision made here.
                                    if (tlsValidationResult.IsSuccess)
                                    {
                                        // The Secret Server Url was approved.
                                        // Process any additional user prompts based on settings
                                        if (await _iSecretServerUrlApprovalManager.ProcessSecretServerUrlApproval(currRequest.Url).ConfigureAwait(false))
                                        {
                                            ProtocolHandlerLauncherSecret? launcherRequest = currRequest;
                                            // Check for Web Login launcher
                                            // Web Login strongly depends on having a Web Login Url set. The Url here is
                                            // already normalized by how we set it in the ProtocolHandlerLauncherSecret SS settings.
                                            // Without a Web Login Url then the back end Web Login Manager will never succeeded. 
                                            if (launcherRequest != null)
                                            {
                                                if (launcherRequest.LauncherType == Constants.ExternalLauncherWebLoginType)
                                                {
                                                    launcherRequest.Url = currRequest.Url.Replace("/api/v1", "/api/nativeclient");
                                                    launcherRequest.BypassHttpsErrors = tlsValidationResult.BypassHttpsErrors;
                                                    // launcherRequest and currRequest refer to the same
                                                    // object, so the edits above are what the browser
                                                    // login manager receives.
                                                    await _iBrowserLoginManager.SetTokenForConnection(launcherRequest);
                                                    // launching accelerates switch to running app rather than 
                                                    // background web authentication
                                                    _ = Task.Delay(100).ContinueWith((_) => _appSettings.ActivateApplication());
                                                }
                                                else // standard launcher processing
                                                {
                                                    currRequest.Url = currRequest.Url.Replace("/api/v1", "/api/nativeclient");
                                                    currRequest.BypassHttpsErrors = tlsValidationResult.BypassHttpsErrors;
                                                    // Standard launchers receive the same URL rewrite
                                                    // and bypass flag, but they open a session instead
                                                    // of setting a browser token.
                                                    await _sessionManager.CreateSession(currRequest).ConfigureAwait(false);
                                                    // launching accelerates switch to running app rather than 
                                                    // background web authentication
                                                    _ = Task.Delay(100).ContinueWith((_) => _appSettings.ActivateApplication());
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure in one request is logged at debug level, and the loop
                            // moves on to the next queued request.
                            _logger.LogDebug(ex, "Error processing protocol URL from parameters: {Params}",
                                string.Join(", ", parameters.Select(p => $"{p.Key}: {p.Value}")));
                        }
                    }

                    // Cancellation throws here. The exception is caught below as a normal
                    // shutdown.
                    await Task.Delay(10, _cancellationToken.Token).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
                _logger.LogDebug("Protocol monitoring task canceled.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in MonitorSingleInstanceFolder.");
            }
        }

        private async Task<bool> IsLauncherLoginAllowed(Dictionary<string, string> kvps)
        {
            // Collects the keys missing from AllowedProtocolHandlerArgs, compared without regard
            // to case. For keys {"url", "extra"}, only "extra" is reported.
            var parameterBlock = kvps.Keys.Where(_ => !AllowedProtocolHandlerArgs.Contains(_, StringComparer.OrdinalIgnoreCase)).ToList();
            // Check for unallowed launcher protocol parameters. Upon finding one prompt user to continue
            if (parameterBlock.Count > 0)
            {
                var notAllowedParamString = string.Join(", ", parameterBlock);
                _logger.LogWarning("Parameters which are not allowed are exists in protocol hander: {ParamteresBlocked}", notAllowedParamString);
                // Shows a confirmation dialog that lists the unexpected keys. The dialog's
                // response becomes the decision, so the user can still accept the request.
                var response = await _mvxNavigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(
                                        new ConfirmationRequest(Resource.Launcher_Warning, $"{notAllowedParamString}"));
                return response;
            }
            // User allowed to continue with parameters
            return true;
        }

        // Create a ProtocolHandlerLauncherSecret object from the protocol handler parameters
        private ProtocolHandlerLauncherSecret? AdjustRequestFromProtocolHandlerLauncherSecret(Dictionary<string, string> parameters)
        {
            // Each property is filled only when its key is present. Absent keys leave the defaults
            // of ProtocolHandlerLauncherSecret.
            ProtocolHandlerLauncherSecret phSec = new ProtocolHandlerLauncherSecret { Name = Constants.LauncherObjectName };
            string? arg;
            if (parameters.TryGetValue(Constants.PhArgUrl, out arg))
                phSec.Url = arg;
            if (parameters.TryGetValue(Constants.PhArgSecretGuid, out arg))
                phSec.Guid = arg;
            if (parameters.TryGetValue(Constants.PhArgLauncherSessionToken, out arg))
                phSec.SessionGuid = arg;
            if (parameters.TryGetValue(Constants.PhArgLauncherType, out arg))
                phSec.LauncherType = arg;
            if (parameters.TryGetValue(Constants.PhArgLauncherApi, out arg))
                phSec.ApiVersion = arg;
            if (!string.IsNullOrEmpty(phSec.Url))
            {
                if (phSec.Url.EndsWith("/api/v1", StringComparison.CurrentCultureIgnoreCase))
                {
                    phSec.Url = phSec.Url.Replace("/api/v1", "/api/" + phSec.ApiVersion);
                }
            }
            return phSec;
        }

        private async Task MonitorProtocolHandlerFolder()
        {
            // The folder list is read once. Changes to the setting after the loop starts are not
            // picked up.
            var folders = _appSettings.ExternalLauncherFolders;
            _logger.LogDebug("Monitoring external launcher folders: {Path}", folders.Aggregate((acc, cur) => $"{acc}, {cur}"));


            // Every 100 ms, rescans all folders and feeds each matching file through ProcessFile.
            // Queued requests are then handled by the other loop.
            while (!_cancellationToken.IsCancellationRequested)
            {
                try
                {
                    IEnumerable<FileInfo> files = [];

                    foreach (var folder in folders)
                    {
                        // Concat builds a lazy chain, so the directories are actually listed only
                        // when ToList runs below.
                        files = files.Concat(CurrentProtocolHandlerFiles(folder));
                    }

                    // An exception from any file ends the current pass for the remaining files. It
                    // is logged below, and the next pass tries again.
                    files.ToList().ForEach(ProcessFile);

                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error when monitor folder {FolderName}.", Constants.ExternalLauncherFolderName);
                }
                await Task.Delay(100, _cancellationToken.Token).ConfigureAwait(false); // Wait before checking the folder again
            }
        }

        /// <summary>
        /// Reads a file that belongs to this process into the queue. Files that fail the process
        /// check are deleted without being read.
        /// </summary>
        private void ProcessFile(FileInfo file)
        {
            if (IsParameterFileForCurrentProcess(file.FullName))
            {
                string args = File.ReadAllText(file.FullName);
                var dict = _mvxJson.DeserializeObject<Dictionary<string, string>>(args);
                if (dict != null)
                    _protocolUrlQueue.Enqueue(dict);
            }

            // Deletion happens only when reading and deserializing succeed. If either throws, the
            // file stays in place and is retried on the next pass.
            File.Delete(file.FullName); // Delete the file after processing
        }

        #region vars

        private Task? _monitorTask = null;
        private Task? _singleInstanceMonitorTask= null;
        /// <summary>
        /// 0 means the loops have not been started and 1 means they have. This field is changed
        /// only through Interlocked.CompareExchange in Start.
        /// </summary>
        private int _isRunning = 0;

        /// <summary>
        /// Keys accepted without a prompt. The timestamp key is allowed here but is never copied
        /// into the request object.
        /// </summary>
        private readonly List<string> AllowedProtocolHandlerArgs = new List<string> {
            Constants.PhArgLauncherType,
            Constants.PhArgSecretGuid,
            Constants.PhArgLauncherSessionToken,
            Constants.PhArgLauncherApi,
            Constants.PhArgUrl,
            Constants.PhArgTimestamp,
        };

        private readonly IMvxJsonConverter _mvxJson;
        private readonly IAppSettings _appSettings;
        private readonly ISessionManager _sessionManager;
        private readonly IConfigurationManager _configMngr;
        private readonly ITlsValidatonManager _iTlsValidationManager;
        private readonly ISecretServerUrlApprovalManager _iSecretServerUrlApprovalManager;
        private readonly ILogger<ExternalLauncherManager> _logger;
        private readonly IMvxNavigationService _mvxNavigationService;
        private readonly IDomainValidationManager _iDomainValidationManager;
        /// <summary>
        /// Shared between several producers (ProcessProtocolUrl callers and the folder poller) and
        /// the single draining loop, which is why it is a concurrent queue.
        /// </summary>
        private readonly ConcurrentQueue<Dictionary<string, string>> _protocolUrlQueue = new ConcurrentQueue<Dictionary<string, string>>();
        /// <summary>
        /// One token covers the manager's whole lifetime. Once cancelled, it stays cancelled.
        /// </summary>
        private readonly CancellationTokenSource _cancellationToken = new CancellationTokenSource();
        private readonly IBrowserLoginManager _iBrowserLoginManager;
        #endregion
    }
}
