using System.Reflection;

using AutoMapper;

using Dratanor.ConnectionManager.Common;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.ExternalStorage.Models;

using MvvmCross;

namespace Dratanor.ConnectionManager.ExternalStorage.Converters
{
    /// <summary>
    /// Automapper profile for converting secret into SSH secret
    /// </summary>
    internal sealed class SshSecretProfile : Profile
    {
        /// <summary>
        /// Instantiate and initialise a new instance of the <see cref="SshSecretProfile"/> class.
        /// </summary>
        public SshSecretProfile()
        {
            CreateMap<ExternalSecret, SshSecret>()
                .ForMember(d => d.Credentials, opt => opt.MapFrom(s => s))
                .AfterMap((s, d) => ImportProperties(s, d))
                .ForAllOtherMembers(d => d.Ignore());
        }

        private static readonly string[] propertyNames = new string[]
        {
            nameof(SshSecret.Name),
            nameof(SshSecret.UseWindowsCredentials),
            nameof(SshSecret.AllowAgentForwarding),
            nameof(SshSecret.UsePresentationHost),
            nameof(SshSecret.EnableX11Forwarding),
            nameof(SshSecret.AuthenticationFailedLocalization),
            nameof(SshSecret.ConnectionFailedLocalization),
            nameof(SshSecret.ConnectionLostLocalization),
            nameof(SshSecret.ConnectionErrorLocalization),
            nameof(SshSecret.ProtocolErrorLocalization),
        };

        private static readonly string[] displayNames = new string[]
        {
            nameof(SshSecret.Name),
            SettingDisplayNames.SshConnectionWindowTitle,
            nameof(SshSecret.AllowAgentForwarding),
            SettingDisplayNames.SshUseWindowsCredentials,
            nameof(SshSecret.EnableX11Forwarding),
            SettingDisplayNames.SshUsePresentationHost,
            nameof(SshSecret.ConnectionFailedLocalization),
            SettingDisplayNames.SshEnableX11Forwarding,
            SettingDisplayNames.SshAllowAgentForwarding,
            nameof(SshSecret.ProtocolErrorLocalization),
        };

        private static readonly bool[] hasDefaults = new bool[]
        {
            false,
            false,
            true,
            false,
            false,
            true,
            true,
            true,
            false,
            false,
        };

        private static readonly PropertyInfo[] properties;

        static SshSecretProfile()
        {
            var type = typeof(SshSecret);
            properties = new PropertyInfo[propertyNames.Length];
            for (int i = 0; i < propertyNames.Length; i++)
            {
                properties[i] = type.GetProperty(propertyNames[i]);
            }
        }

        private void ImportProperties(ExternalSecret externalSecret, SshSecret rdpSecret)
        {
            var userSettings = Mvx.IoCProvider.GetSingleton<Common.Interfaces.IUserSettingsProvider>().UserSettings.SshSettings;

            SecretProfile.ImportProperties(
                externalSecret,
                rdpSecret,
                userSettings,
                properties,
                displayNames,
                hasDefaults);

            rdpSecret.UserName = null;
            rdpSecret.Password = null;
        }
    }
}
