/*
 * Builds the display name for a session tab by joining a secret name and a computer name as "first
 * [second]". A user setting decides the order: the secret name comes first unless
 * DisplayServerNameBeforeSecretName is set, in which case the computer name comes first. Settings
 * are read from the injected provider on every call, so a changed setting applies to the next name
 * created.
 */
using System;

using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.SecretServer;
using Dratanor.ConnectionManager.Common.Models.Security;

namespace Dratanor.ConnectionManager.Core.Managers
{
    class SessionNameProvider : ISessionNameProvider
    {
        private readonly IUserSettingsProvider _userSettingsProvider;

        public SessionNameProvider(IUserSettingsProvider userSettingsProvider)
        {
            _userSettingsProvider = userSettingsProvider;
        }

        public string CreateSessionName(Common.Models.RdpSecret secret)
        {
            if (secret == null)
            {
                throw new ArgumentNullException(nameof(secret));
            }

            // For example, with Name "Web" and ComputerName "srv1", this gives "Web [srv1]" when
            // the flag is false and "srv1 [Web]" when it is true.
            if (!_userSettingsProvider.UserSettings.TabNamingSettings.DisplayServerNameBeforeSecretName)
            {
                return $"{secret.Name} [{secret.ComputerName}]";
            }

            return $"{secret.ComputerName} [{secret.Name}]";
        }

        /// <summary>
        /// Uses the same null check and ordering rule as the RdpSecret overload.
        /// </summary>
        public string CreateSessionName(Common.Models.SshSecret secret)
        {   
            if (secret == null)
            {
                throw new ArgumentNullException(nameof(secret));
            }
            
            if (!_userSettingsProvider.UserSettings.TabNamingSettings.DisplayServerNameBeforeSecretName)
            {
                return $"{secret.Name} [{secret.ComputerName}]";
            }

            return $"{secret.ComputerName} [{secret.Name}]";
        }

        public string CreateSessionName(ISecretSession session)
        {
            if (session == null)
            {
                throw new ArgumentNullException(nameof(session));
            }

            var tabNamingSettings = _userSettingsProvider.UserSettings.TabNamingSettings;

            string sessionSecretName = null;

            // With SecretServerCredentials, ReplaceLocalSecretNameWithMapped picks between the
            // Secret Server name and the local name; in every other case the Secret Server secret
            // name is used.
            if (session.Secret != null 
                && session.Secret.Credentials is SecretServerCredentials)
            {
                sessionSecretName = tabNamingSettings.ReplaceLocalSecretNameWithMapped
                    ? session.SecretServerSecret.Name
                    : session.Secret.Name;
            }
            else
            {
                sessionSecretName = session.SecretServerSecret.Name;
            }

            // Falls back to ComputerName when TargetComputerName is null, empty or only
            // whitespace.
            var targetComputerName = string.IsNullOrWhiteSpace(session.TargetComputerName) 
                ? session.ComputerName 
                : session.TargetComputerName;
            
            if (!tabNamingSettings.DisplayServerNameBeforeSecretName)
            {
                return $"{sessionSecretName} [{targetComputerName}]";
            }

            return $"{targetComputerName} [{sessionSecretName}]";
        }
    }
}
