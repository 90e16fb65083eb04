/*
 * Session tab for an SSH secret. It passes commands and console keys to the terminal view through
 * MvvmCross interactions and runs each one through the base Execute wrapper. When a secret arrives
 * without terminal colours, it gets the user's default SSH colours, or on recreate the colours of
 * the current secret. Proxied sessions always report that they must be closed.
 */
using System;
using System.Security;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Constants;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.SecretServer;
using Microsoft.Extensions.Logging;
using MvvmCross.ViewModels;

namespace Dratanor.ConnectionManager.Core.ViewModels.Sessions
{
    public class SecretServerSshSessionViewModel : SecretServerSessionViewModelBase<CreateSecretServerSshSessionRequest,SshSecret>,ISshSessionViewModel
    {
        private string _userName;
        private SecureString _securePassword;
        private readonly IUserSettingsProvider _userSettingsProvider;
        private readonly ILogger<SecretServerSshSessionViewModel> _logger;

        public SecretServerSshSessionViewModel(ISessionManager sessionManager,   
                                        IAppWaitStateManager appWaitStateManager,
                                        ISessionNameProvider sessionNameProvider,
                                        IUserSettingsProvider userSettingsProvider,
                                        IScreenshotsClientsManager screenshotsClientsManager,
                                        IAppSettings appSettings,
                                        ILoggerFactory logProvider)
            :base(sessionManager, appWaitStateManager, sessionNameProvider, screenshotsClientsManager, appSettings)
        {
            _userSettingsProvider = userSettingsProvider;
            // The view subscribes to these interactions; raising one sends the command text or key
            // to the terminal.
            ExecuteCommandInteraction = new MvxInteraction<string[]>();
            ExecuteConsoleKeyInteraction = new MvxInteraction<ConsoleKey>();

            _logger = logProvider.CreateLogger<SecretServerSshSessionViewModel>();
        }

        public MvxInteraction<string[]> ExecuteCommandInteraction { get; private set; }
        public MvxInteraction<ConsoleKey> ExecuteConsoleKeyInteraction { get; private set; }

        public override TabModelColor Color => TabModelColor.SshSessionTabColor;

        public SshSecret SshSecret => Connection;

        protected override void OnConnectionChanged()
        {
            base.OnConnectionChanged();
            // Connection can be null here, so colours are filled in only when a secret is present.
            if (Connection != null)
            {
                // Colours already on the secret are kept; only a missing set falls back to the
                // user's SSH settings.
                if (Connection.TerminalColors == null)
                {
                    Connection.TerminalColors = _userSettingsProvider.UserSettings.SshSettings.TerminalColors;
                }
            }
            // SshSecret just returns Connection, so its change notification is raised here.
            RaisePropertyChanged(nameof(SshSecret));
        }

        public string UserName
        {
            get { return _userName; }
            set
            {
                _userName = value;
                RaisePropertyChanged(nameof(UserName));
            }
        }

        public SecureString SecurePassword
        {
            get { return _securePassword; }
            set
            {
                _securePassword = value;
                RaisePropertyChanged(nameof(SecurePassword));
            }
        }

        public Task ExecuteCommand(string[] commandText)
        {
            // The raise runs inside the base Execute helper, so the interaction fires only when
            // that helper invokes the action.
            return Execute(() =>
            {
                ExecuteCommandInteraction.Raise(commandText);
            });
        }
        public Task ExecuteConsoleKeyCommand(ConsoleKey key)
        {
            return Execute(() =>
            {
                ExecuteConsoleKeyInteraction.Raise(key);
            });
        }

        protected override void ConnectionSuccededAction()
        {
            if (SshSecret.IsSshProxy)
            {
                _logger.LogInformation($"Session proxy for {SshSecret.ComputerName} is established");
            }
            else
            {
                _logger.LogInformation($"Session for {SshSecret.ComputerName} is established");
            }
            base.ConnectionSuccededAction();
        }

        public override Task RecreateSession(ISecretSession secretSession)
        {
            // The replacement secret inherits the current tab's colours only if it has none of its
            // own and the current secret exists. This keeps the colours set by OnConnectionChanged
            // when the session is rebuilt.
            if (secretSession.Secret is SshSecret sshSecret && sshSecret.TerminalColors == null)
            {
                if (SshSecret != null)
                    sshSecret.TerminalColors = SshSecret.TerminalColors;
            }

            // The colour carry-over happens before the base call, which then takes the updated
            // secret.
            return base.RecreateSession(secretSession);
        }

        public override bool NeedSessionToClose()
        {
            // Same rule as the RDP tab: a proxied SSH session must always close, and the null
            // check covers the case where no connection is set yet.
            if (SshSecret != null && SshSecret.IsSshProxy)
            {
                return true;
            }

            return base.NeedSessionToClose();
        }
    }
}
