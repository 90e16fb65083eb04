/*
 * Converts an ExternalSecret into an SshSecret with AutoMapper. Credentials is mapped from the
 * whole source and every other member is ignored. Afterwards, SecretProfile.ImportProperties
 * copies a fixed list of SSH properties through reflection, using the user's SSH settings fetched
 * from the MvvmCross IoC container.
 */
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
            // AfterMap runs once the Credentials mapping is done, so ImportProperties receives a
            // destination whose credentials are already set.
            CreateMap<ExternalSecret, SshSecret>()
                .ForMember(d => d.Credentials, opt => opt.MapFrom(s => s))
                .AfterMap((s, d) => ImportProperties(s, d))
                .ForAllOtherMembers(d => d.Ignore());
        }

        private static readonly string[] propertyNames = new string[]
        {
            nameof(SshSecret.Name),
            nameof(SshSecret.ComputerName),
            nameof(SshSecret.Port),
            nameof(SshSecret.UserName),
            nameof(SshSecret.Password),
            nameof(SshSecret.PrivateKeyFile),
            nameof(SshSecret.CharacterSet),
            nameof(SshSecret.Font),
            nameof(SshSecret.FontSize),
        };

        private static readonly string[] displayNames = propertyNames;

        /// <summary>
        /// One flag per entry of propertyNames, in the same order; only CharacterSet, Font and
        /// FontSize are marked true.
        /// </summary>
        private static readonly bool[] hasDefaults = new bool[]
        {
            false,
            false,
            false,
            false,
            false,
            false,
            true,
            true,
            true,
        };

        private static readonly PropertyInfo[] properties;

        /// <summary>
        /// Resolves each listed property once, keeping the properties array index-aligned with the
        /// name, display-name and default arrays.
        /// </summary>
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
            // Resolved on every mapping, so the settings provider must be registered before any
            // SshSecret is mapped.
            var userSettings = Mvx.IoCProvider.GetSingleton<Common.Interfaces.IUserSettingsProvider>().UserSettings.SshSettings;

            SecretProfile.ImportProperties(
                externalSecret,
                rdpSecret,
                userSettings,
                properties,
                displayNames,
                hasDefaults);

            // Clears both values after the import, so the SshSecret never keeps a user name or
            // password copied by ImportProperties.
            rdpSecret.UserName = null;
            rdpSecret.Password = null;
        }
    }
}
