/*
 * Session tab for a Remote Desktop secret. It exposes the connection under a typed RdpSecret
 * property and logs on connect whether the session goes through a proxy. A proxied session always
 * reports that it must be closed.
 */
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Constants;
using Dratanor.ConnectionManager.Core.Managers;
using Microsoft.Extensions.Logging;

namespace Dratanor.ConnectionManager.Core.ViewModels.Sessions
{
    public class SecretServerRdpSessionViewModel : SecretServerSessionViewModelBase<CreateSecretServerRdpSessionRequest, RdpSecret>,IRdpSessionViewModel
    {
        private readonly ILogger<SecretServerRdpSessionViewModel> _logger;

        public SecretServerRdpSessionViewModel(
            ISessionManager sessionManager, 
            IAppSettings appSettings, 
            IAppWaitStateManager appWaitStateManager, 
            ISessionNameProvider sessionNameProvider, 
            IScreenshotsClientsManager screenshotsClientsManager, 
            ILoggerFactory logProvider)
            : base(sessionManager, appWaitStateManager, sessionNameProvider, screenshotsClientsManager, appSettings)
        {
            _logger = logProvider.CreateLogger<SecretServerRdpSessionViewModel>();
        }

        public override TabModelColor Color => TabModelColor.RdpSessionTabColor;

        /// <summary>
        /// Same object as Connection, so a change notification has to be raised by hand whenever
        /// the connection changes.
        /// </summary>
        public RdpSecret RdpSecret => Connection;

        protected override void OnConnectionChanged()
        {
            base.OnConnectionChanged();
            // Refreshes bindings on RdpSecret, which has no setter of its own to raise the
            // notification.
            RaisePropertyChanged(nameof(RdpSecret));
        }

        protected override void ConnectionSuccededAction()
        {
            // Only the log text differs between proxy and direct sessions; the base success
            // handling runs in both cases.
            if (RdpSecret.IsRdpProxy)
            {
                _logger.LogInformation($"Session proxy for {RdpSecret.ComputerName} is established");
            }
            else
            {
                _logger.LogInformation($"Session for {RdpSecret.ComputerName} is established");
            }
            base.ConnectionSuccededAction();
        }

        public override bool NeedSessionToClose()
        {
            // A proxied session must always be closed, whatever the base class decides; the null
            // check keeps this safe before a connection is set.
            if (RdpSecret != null && RdpSecret.IsRdpProxy)
            {
                return true;
            }

            return base.NeedSessionToClose();
        }
    }
}
