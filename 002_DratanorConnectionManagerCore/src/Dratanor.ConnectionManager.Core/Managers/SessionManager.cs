/*
 * Part of the session manager: it keeps the open sessions and repository adapters in thread-safe
 * dictionaries keyed by string, and answers whether any of those sessions are still running. The
 * constructor stores its injected services and subscribes to six messenger messages, so end,
 * warning and inactivity notices for server sessions and repository lock, delete and local-storage
 * unload events reach the manager on the main thread. The private helpers branch on a secret's
 * type to clone it, read its host name or read its proxy flag. Cloning supports RDP, SSH and
 * server secrets, while the other two helpers support only RDP and SSH.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using AutoMapper;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Interfaces.RecentSecrets;
using Dratanor.ConnectionManager.Common.Interfaces.Repository;
using Dratanor.ConnectionManager.Common.Messages;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.ViewModels.Sessions;
using Dratanor.ConnectionManager.SecretServer;
using Dratanor.ConnectionManager.SecretServer.Messages;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using DryIoc;
using Microsoft.Extensions.Logging;

namespace Dratanor.ConnectionManager.Core.Managers
{
    public partial class SessionManager : ISessionManager
    {
        private readonly IResolverContext _scope;
        private readonly IMvxNavigationService _navigationService;
        private readonly IMvxViewModelLoader _viewModelLoader;
        private readonly IMapper _mapper;
        private readonly IAppSettings _appSettings;
        private readonly IMvxMessenger _messenger;
        /// <summary>
        /// MvvmCross messenger subscriptions are held weakly by default, so these tokens are kept
        /// in fields to keep each subscription alive for the manager's lifetime.
        /// </summary>
        private readonly MvxSubscriptionToken _secretServerMessageToken;
        private readonly MvxSubscriptionToken _secretServerWarningMessageToken;
        private readonly MvxSubscriptionToken _secretServerInactivityMessageToken;
        private readonly MvxSubscriptionToken _repositoryLockedMessageToken;
        private readonly MvxSubscriptionToken _repositoryDeletedMessageToken;
        private readonly IRecentSecretProvider _recentSecretProvider;
        private readonly ISecretRepositoriesProvider _repositoriesProvider;
        private readonly IAppWaitStateManager _appWaitStateManager;
        private readonly ILogger<SessionManager> _logger;
        private readonly ISecretSessionManager _secretSessionManager;
        private readonly IErrorProcessingManager _errorProcessingManager;
        private readonly ILocalRepositoryContentManager _localSecretManager;
        private readonly ISecretServerSecretManager _secretServerSecretManager;
        private readonly ILocalization _localization;
        private readonly MvxSubscriptionToken _localStorageUnloadedMessageToken;
        private readonly IConfigurationManager _configurationManager;
        private readonly IBrowserManager _browserManager;

        /// <summary>
        /// Concurrent dictionaries allow lookups and updates from several threads, such as message
        /// handlers and background work, without extra locking.
        /// </summary>
        private ConcurrentDictionary<string, ISecretRepositoryAdapter> _repositoryAdapters = new ConcurrentDictionary<string, ISecretRepositoryAdapter>();
        private ConcurrentDictionary<string, ISessionViewModel> _sessions = new ConcurrentDictionary<string, ISessionViewModel>();
        /// <summary>
        /// Initial and maximum count of 1, so at most one caller can hold this lock at a time.
        /// </summary>
        private SemaphoreSlim _sessionLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Initial and maximum count of 7, so at most seven holders can be inside this semaphore at
        /// once; an eighth waits until one releases.
        /// </summary>
        private SemaphoreSlim _bulkOpenSemaphore = new SemaphoreSlim(7, 7);

        public SessionManager(
            IResolverContext scope,
            IMvxNavigationService navigationService,
            IMvxViewModelLoader viewModelLoader,
            IMapper mapper,
            IMvxMessenger messenger,
            IRecentSecretProvider recentSecretProvider,
            ISecretRepositoriesProvider secretRepositoriesProvider,
            IAppSettings appSettings,
            IAppWaitStateManager appWaitStateManager,
            ISecretSessionManager secretSessionManager,
            IErrorProcessingManager errorProcessingManager,
            ILoggerFactory logProvider,
            ILocalRepositoryContentManager localSecretManager,
            ISecretServerSecretManager secretServerSecretManager,
            ILocalization localization,
            IConfigurationManager configurationManager,
            IBrowserManager browserManager)
        {
            _scope = scope;
            _navigationService = navigationService;
            _viewModelLoader = viewModelLoader;
            _mapper = mapper;
            _messenger = messenger;
            _appSettings = appSettings;
            _recentSecretProvider = recentSecretProvider;
            _repositoriesProvider = secretRepositoriesProvider;
            _secretSessionManager = secretSessionManager;
            _appWaitStateManager = appWaitStateManager;
            _errorProcessingManager = errorProcessingManager;
            _localSecretManager = localSecretManager;
            _secretServerSecretManager = secretServerSecretManager;
            _localization = localization;
            _configurationManager = configurationManager;
            _browserManager = browserManager;
            _logger = logProvider.CreateLogger<SessionManager>();
            // SubscribeOnMainThread marshals each handler to the UI thread, so handlers can touch
            // view models directly.
            _secretServerMessageToken = messenger.SubscribeOnMainThread<EndSecretServerSessionMessage>(OnEndSecretSessionMessageReceived);
            _secretServerWarningMessageToken = messenger.SubscribeOnMainThread<WarningSecretServerSessionMessage>(WarningSecretServerSessionMessageReceived);
            _secretServerInactivityMessageToken = messenger.SubscribeOnMainThread<InactivitySecretServerSessionMessage>(OnInactivitySecretServerSessionMessageReceived);
            _repositoryLockedMessageToken = messenger.SubscribeOnMainThread<RepositoryLockedMessage>(RepositoryLockedMessageHandler);
            _repositoryDeletedMessageToken = messenger.SubscribeOnMainThread<RepositoryDeletedMessage>(RepositoryRemovedMessageHandler);
            _localStorageUnloadedMessageToken = messenger.SubscribeOnMainThread<LocalStorageUnloadedMessage>(OnLocalStorageUnloaded);
        }

        public bool CheckActiveSessionsRunning()
        {
            // Returns false when no sessions are registered, and stops at the first session that
            // IsSessionActive accepts.
            return _sessions.Values.Any(IsSessionActive);
        }

        public bool CheckExternalApplicationsRunning()
        {
            bool isRunning = false;

            // Loops over a list copy of the values, so sessions added or removed while the loop
            // runs do not affect it.
            foreach (var session in _sessions.Values.ToList())
            {
                switch (session)
                {
                    // Only sessions that implement ISecretSessionViewModel are checked; other
                    // session kinds never match, so a dictionary holding only those returns false.
                    case ISecretSessionViewModel sessionViewModel when sessionViewModel.SecretSession.Launcher.Type ==
                                                                        SecretType.ExternalApplication:
                        isRunning = true;
                        break;
                }

                // Leaves the loop at the first external-application session, because one match
                // already fixes the result.
                if (isRunning)
                {
                    break;
                }
            }

            return isRunning;
        }

        /// <summary>
        /// Produces a new object of the same concrete type by mapping the secret onto itself
        /// through AutoMapper, using whatever same-type maps are configured. Only RDP, SSH and
        /// server secrets can be cloned; any other Type throws InvalidOperationException.
        /// </summary>
        private Secret CloneSecret(Secret secret)
        {
            Secret c = null;

            switch (secret.Type)
            {
                case SecretType.Rdp:
                    c = _mapper.Map<RdpSecret, RdpSecret>(secret as RdpSecret);
                    break;
                case SecretType.Ssh:
                    c = _mapper.Map<SshSecret, SshSecret>(secret as SshSecret);
                    break;
                case SecretType.SecretServer:
                    c = _mapper.Map<SecretServerSecret, SecretServerSecret>(secret as SecretServerSecret);
                    break;
                default:
                    throw new InvalidOperationException();
            }

            return c;
        }

        /// <summary>
        /// Reads the host name from the concrete secret class matching Type. The null-forgiving
        /// operator only silences compiler warnings, so a secret whose Type does not match its
        /// class fails with NullReferenceException. Types other than RDP and SSH throw
        /// NotSupportedException.
        /// </summary>
        private string GetComputerName(Secret secret)
        {
            string result = null;

            switch (secret.Type)
            {
                case SecretType.Rdp:
                    result = (secret as RdpSecret)!.ComputerName;
                    break;
                case SecretType.Ssh:
                    result = (secret as SshSecret)!.ComputerName;
                    break;
                default:
                    throw new NotSupportedException();
            }

            // Callers get either a non-empty name or an exception; a null or "" name is never
            // returned.
            if (string.IsNullOrEmpty(result))
            {
                throw new InvalidOperationException("Computer name is empty.");
            }

            return result;
        }

        /// <summary>
        /// Unlike the two helpers above, this one does not throw for unsupported types: a server
        /// secret or any other type falls through and yields false.
        /// </summary>
        private bool IsProxyEnabled(Secret secret)
        {
            bool result = false;

            switch (secret.Type)
            {
                case SecretType.Rdp:
                    if ((secret as RdpSecret)!.IsRdpProxy)
                    {
                        result = true;
                    }
                    break;
                case SecretType.Ssh:
                    if ((secret as SshSecret)!.IsSshProxy)
                    {
                        result = true;
                    }
                    break;
            }

            return result;
        }
    }
}
