/*
 * Converts Secret Server custom launcher arguments into an ExternalApplicationSecret through
 * AutoMapper. Windows destination fields take the Win-prefixed source values, Mac fields take the
 * unprefixed ones, and both passwords pass through ToSecStr. Destination members without an
 * explicit map are ignored. The AfterMap step then fills ProcessArguments, reading the UseSshProxy
 * value that member mapping has already set.
 */
using AutoMapper;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.SecretServer.Models.SoapService;
using Dratanor.ConnectionManager.SecureStrings;
using System.Linq;

namespace Dratanor.ConnectionManager.SecretServer.Converters
{
    /// <summary>
    /// AutoMapper profile for converting Secret Server launcher arguments to external application secrets
    /// </summary>
    internal class ExternalApplicationSecretProfile : Profile
    {
        public ExternalApplicationSecretProfile()
        {
            // Tunnel arguments and the proxy flag are only taken when both UseSshProxy and
            // UseSSHTunnel are true; if either is false, the plain arguments are used and the
            // proxy is off.
            CreateMap<CustomLauncherArguments, ExternalApplicationSecret>()
                .ForMember(d => d.UserName, map => map.MapFrom(s => s.Username))
                .ForMember(d => d.Password, map => map.MapFrom(s => s.Password.ToSecStr()))
                .ForMember(d => d.Domain, map => map.MapFrom(s => s.Domain))
                .ForMember(d => d.ProcessName, map => map.MapFrom(s => s.WinProcessName))
                .ForMember(d => d.MacProcessName, map => map.MapFrom(s => s.Processname))
                .ForMember(d => d.MacProcessArguments, map => map.MapFrom(s => s.UseSshProxy && s.UseSSHTunnel ? s.ProcessTunnelArgs : s.ProcessArgs))
                .ForMember(d => d.MacFileToRun, map => map.MapFrom(s => s.FileToRun))
                .ForMember(d => d.LaunchAsUser, map => map.MapFrom(s => s.WinLaunchAsUser))
                .ForMember(d => d.FileToRun, map => map.MapFrom(s => s.WinFileToRun))
                .ForMember(d => d.LoadUserProfile, map => map.MapFrom(s => s.WinLoadUserProfile))
                .ForMember(d => d.UseShellExecute, map => map.MapFrom(s => s.WinUseShellExecute))
                .ForMember(d => d.RecordMultipleWindows, map => map.MapFrom(s => s.RecordMultipleWindows))
                .ForMember(d => d.AdditionalProcessesToRecord, map => map.MapFrom(s => s.AdditionalProcessesToRecord))
                .ForMember(d => d.UseSshProxy, map => map.MapFrom(s => s.UseSshProxy && s.UseSSHTunnel))
                .ForMember(d => d.SshProxyHost, map => map.MapFrom(s => s.SshProxyHost))
                .ForMember(d => d.SshProxyPort, map => map.MapFrom(s => s.SshProxyPort))
                .ForMember(d => d.SshProxyUserName, map => map.MapFrom(s => s.SshProxyUserName))
                .ForMember(d => d.SshProxyPassword, map => map.MapFrom(s => s.SshProxyPassword.ToSecStr()))
                .ForMember(d => d.SshPublicKeyFingerPrint, map => map.MapFrom(s => s.FingerprintSHA1String))
                .ForMember(d => d.TunnelRemoteHost, map => map.MapFrom(s => s.TunnelRemoteHost))
                .ForMember(d => d.TunnelRemotePort, map => map.MapFrom(s => s.TunnelRemotePort))
                .ForMember(d => d.PreserveClientProcess, map => map.MapFrom(s => s.PreserveClientProcess))
                .AfterMap((s, d) => PostProcessing(s, d))
                .ForAllOtherMembers(m => m.Ignore());
        }

        /// <summary>
        /// Sets ProcessArguments, which has no ForMember entry and so would otherwise be left alone
        /// by ForAllOtherMembers.
        /// </summary>
        private void PostProcessing(CustomLauncherArguments configuration, ExternalApplicationSecret secret)
        {
            // This works because AfterMap runs after the member maps, so secret.UseSshProxy
            // already holds the combined value of both source flags.
            string processArgs = secret.UseSshProxy ? configuration.WinProcessTunnelArgs : configuration.WinProcessArgs;

            // If either setting is blank, the arguments pass through unchanged.
            if (!string.IsNullOrWhiteSpace(configuration.WindowsEscapeCharacter)
                && !string.IsNullOrWhiteSpace(configuration.WindowsCharactersToEscape))
            {
                foreach (char charToEscape in configuration.WindowsCharactersToEscape.ToArray())
                {
                    // Each listed character gets the escape string put in front of it, one
                    // character at a time. With escape "^" and characters "&|", "a&b|c" becomes
                    // "a^&b^|c". If the escape character is also in the list, escapes already
                    // added are escaped again: with characters "&^", "a&b" becomes "a^&b" and then
                    // "a^^&b".
                    processArgs = processArgs.Replace(charToEscape.ToString(), $"{configuration.WindowsEscapeCharacter}{charToEscape}");
                }
            }

            secret.ProcessArguments = processArgs;
        }
    }
}
