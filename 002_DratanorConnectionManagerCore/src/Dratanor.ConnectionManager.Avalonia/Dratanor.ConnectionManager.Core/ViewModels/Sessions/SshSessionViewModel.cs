/*
 * View model for an SSH session tab, built on the shared session base, which takes the session
 * manager, wait-state manager, screenshot manager and app settings. Prepare takes the SSH secret
 * from the creation request and, when the secret has no terminal colors, fills them from the
 * user's SSH settings. Command lines and single console keys are forwarded to the view through
 * interactions, each raised inside the base class's Execute wrapper. Tab text comes from the
 * session name provider applied to the stored secret. A successful connection is logged as either
 * a proxy or a native session before the base handling runs.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Security;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Models;
using MvvmCross.ViewModels;
using Microsoft.Extensions.Logging;
// using Dratanor.ConnectionManager.Core.Common.Extensions; (no part holds it; a namespace of this name would hide another one the file names)
using Dratanor.ConnectionManager.Core.Constants;
using Dratanor.ConnectionManager.Core.Handlers.SshShell;
using Dratanor.ConnectionManager.Core.Initialization;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.Services;
using Dratanor.ConnectionManager.Core.Specifications;

namespace Dratanor.ConnectionManager.Core.ViewModels.Sessions
{
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
    public class SshSessionViewModel : SessionViewModelBase<CreateSshSessionRequest, SshSecret>, ISshSessionViewModel
    {
        private string _userName;
        private SshSecret _sshSecret;
        private SecureString _securePassword;
        private readonly ISessionNameProvider _sessionNameProvider;
        private readonly IUserSettingsProvider _userSettingsProvider;
        private readonly IErrorProcessingManager _errorProcessingManager;
        private readonly ILogger<SshSessionViewModel> _logger;

        public SshSessionViewModel(
            ISessionManager sessionManager,
            IErrorProcessingManager errorProcessingManager,
            IAppWaitStateManager appWaitStateManager,
            IUserSettingsProvider userSettingsProvider,
            ISessionNameProvider sessionNameProvider,
            IScreenshotsClientsManager screenshotsClientsManager,
            IAppSettings appSettings, 
            ILoggerFactory logProvider) : base(sessionManager, appWaitStateManager, screenshotsClientsManager, appSettings)
        {
            _userSettingsProvider = userSettingsProvider;
            _errorProcessingManager = errorProcessingManager;
            _sessionNameProvider = sessionNameProvider;
            
            // The interactions are created here, before any view subscribes, and their setters are
            // private, so a subscriber keeps the same instance for the lifetime of this object.
            ExecuteCommandInteraction = new MvxInteraction<string[]>();
            RecreateSessionInteraction = new MvxInteraction<SshSecret>();

            ExecuteConsoleKeyInteraction = new MvxInteraction<ConsoleKey>();
            
            _logger = logProvider.CreateLogger<SshSessionViewModel>();
        }

        public MvxInteraction<string[]> ExecuteCommandInteraction { get; private set; }
        public MvxInteraction<ConsoleKey> ExecuteConsoleKeyInteraction { get; private set; }

        /// <summary>
        /// Computed on every read from _sshSecret, so it depends on Prepare having run; no
        /// notification is raised when the secret changes.
        /// </summary>
        public override string Text => _sessionNameProvider.CreateSessionName(_sshSecret);

        public override TabModelColor Color =>TabModelColor.SshSessionTabColor;
        public SshSecret SshSecret
        {
            get => _sshSecret;

            set
            {
                _sshSecret = value;
                RaisePropertyChanged(nameof(SshSecret));
            }
        }

        public override void Prepare(CreateSshSessionRequest request)
        {
            base.Prepare(request);
            
            // Assigns the field directly, so no SshSecret change notification is raised during
            // preparation.
            _sshSecret = request.Secret;

            // Only a null value is replaced, and the default colors from user settings are written
            // onto the secret held in _sshSecret.
            if (_sshSecret.TerminalColors == null)
            {
                _sshSecret.TerminalColors = _userSettingsProvider.UserSettings.SshSettings.TerminalColors;
            }
        }

        public string UserName
        {
            get => _userName;
            set
            {
                _userName = value;
                RaisePropertyChanged(nameof(UserName));
            }
        }
        public SecureString SecurePassword
        {
            get => _securePassword;
            set
            {
                _securePassword = value;
                RaisePropertyChanged(nameof(SecurePassword));
            }
        }
        
        /// <summary>
        /// All command lines travel as one array in a single Raise, wrapped by the base Execute.
        /// </summary>
        public Task ExecuteCommand(string[] commandText) => Execute(() => ExecuteCommandInteraction.Raise(commandText));
        public Task ExecuteConsoleKeyCommand(ConsoleKey key) => Execute(() => ExecuteConsoleKeyInteraction.Raise(key));
        
        protected override void ConnectionSuccededAction()
        {
            // Reads SshSecret, which Prepare must have set; only the log text differs between
            // proxy and native sessions, and the base handling runs after logging in both cases.
            if(SshSecret.IsSshProxy)
            {
                _logger.LogInformation("Successfully connected to an SSH Proxy on host " + SshSecret.ComputerName);
            }
            else
            {
                _logger.LogInformation("Successfully connected to a native SSH session on host " + SshSecret.ComputerName);
            }
            
            base.ConnectionSuccededAction();
        }
    }
}
