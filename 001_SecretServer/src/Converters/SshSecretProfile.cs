/*
 * Builds an AutoMapper map that turns PuttyLauncherArguments into an SshSecret, copying the
 * credentials, host, port and base64 private key and flagging the "SshProxy" proxy type. After the
 * members are mapped, terminal display settings are copied from the user settings singleton, which
 * is resolved through MvvmCross.
 */
using System;

using AutoMapper;

using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.SecretServer.Models.SoapService;
using Dratanor.ConnectionManager.SecureStrings;

using MvvmCross;

namespace Dratanor.ConnectionManager.SecretServer.Converters
{
    internal class SshSecretProfile : Profile
    {
        public SshSecretProfile()
        {
            CreateMap<PuttyLauncherArguments, SshSecret>()
                .ForMember(d => d.UserName, opt => opt.MapFrom(s => s.Username))
                .ForMember(d => d.Password, opt => opt.MapFrom(s => s.Password.ToSecStr()))
                .ForMember(d => d.ComputerName, opt => opt.MapFrom(s => s.GetHost()))
                .ForMember(d => d.TargetComputerName, opt => opt.MapFrom(s => GetTargetComputerName(s)))
                .ForMember(d => d.Port, opt => opt.MapFrom(s => s.GetPort()))
                .ForMember(d => d.FontSize, opt => opt.MapFrom(s => 8))
                .ForMember(d => d.PrivateKeyBuffer, opt => opt.MapFrom(s => Convert.FromBase64String(s.SSHPrivateKey)))
                .ForMember(d => d.Passphrase, opt => opt.MapFrom(s => s.SSHPrivateKeyPassPhrase.ToSecStr()))
                .ForMember(d => d.IsSshProxy, opt => opt.MapFrom(s => !string.IsNullOrEmpty(s.CredentialProxyType) &&
                                                                      s.CredentialProxyType == "SshProxy"))
                .AfterMap((s, d) => GetDefaultsFromUserSettings(s, d))
                .ForAllOtherMembers(m => m.Ignore());
        }

        /// <summary>
        /// Returns Target when the proxy type is "SshProxy" and Target has non-whitespace text,
        /// otherwise Host under the same proxy type, otherwise an empty string. For example, proxy
        /// "SshProxy", Target "  " and Host "h1" give "h1". Without that proxy type the result is
        /// "" whatever the hosts hold.
        /// </summary>
        private string GetTargetComputerName(PuttyLauncherArguments launcherArguments)
        {
            string targetComputerName = string.Empty;

            if (!string.IsNullOrWhiteSpace(launcherArguments.Target))
            {
                if (!string.IsNullOrEmpty(launcherArguments.CredentialProxyType))
                {
                    if (launcherArguments.CredentialProxyType == "SshProxy")
                    {
                        return launcherArguments.Target;
                    }
                }
            }

            if (!string.IsNullOrWhiteSpace(launcherArguments.Host))
            {
                if (!string.IsNullOrEmpty(launcherArguments.CredentialProxyType))
                {
                    if (launcherArguments.CredentialProxyType == "SshProxy")
                    {
                        targetComputerName = launcherArguments.Host;
                    }
                }
            }

            return targetComputerName;
        }

        private void GetDefaultsFromUserSettings(PuttyLauncherArguments launcherArguments, SshSecret secret)
        {
            // The settings are fetched again on every mapping rather than stored when the profile
            // is built.
            var userSettings = Mvx.IoCProvider.GetSingleton<IUserSettingsProvider>().UserSettings;
            secret.CharacterSet = userSettings.SshSettings.CharacterSet;
            secret.Font = userSettings.SshSettings.Font;
            secret.FontSize = userSettings.SshSettings.FontSize;
            secret.TerminalColors = userSettings.SshSettings.TerminalColors;
        }
    }
}
