/*
 * Defines an AutoMapper profile that turns an ExternalSecret into an SshSecret. Only Credentials
 * is mapped by member rule, taken from the whole source object, and all other members are ignored.
 * The rest is filled after mapping, when MapAfter passes source and destination to
 * SecretProfile.CopyProperties with the user's SSH settings and three fixed tables. The user name
 * and password are then cleared.
 */
using AutoMapper;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.ExternalStorage.Models;
using MvvmCross;
using System.Linq;
using System.Reflection;

namespace Mappings
{
    internal sealed class SshSecretProfile : Profile
    {
        #region Constructors

        public SshSecretProfile()
        {
            // AutoMapper config
            CreateMap<ExternalSecret, SshSecret>()
                .ForMember(b => b.Credentials, _ => _.MapFrom(a => a))
                .AfterMap(MapAfter)
                .ForAllOtherMembers(_ => _.Ignore());
        }
        #endregion Constructors

        #region Private Methods

        /// <summary>
        /// Ten property names; reflected below into the PropertyInfo array passed to the copy.
        /// </summary>
        private static readonly string[] QuickConnectIgnoreUserProperties = new[]
        {
            nameof(SshSecret.Name),
            nameof(SshSecret.CharacterSet),
            nameof(SshSecret.Font),
            nameof(SshSecret.FontSize),
            nameof(SshSecret.AuthenticationMethod),
            nameof(SshSecret.Password),
            nameof(SshSecret.UserName),
            nameof(SshSecret.SkipHostKeyVerification),
            nameof(SshSecret.Skin),
            nameof(SshSecret.LaunchFileTransfer),
        };

        /// <summary>
        /// Ten property names, passed to the copy next to the reflected array.
        /// </summary>
        private static readonly string[] QuickConnectIgnoreUserProperties_EnableIgnore = new[]
        {
            nameof(SshSecret.Name),
            nameof(SshSecret.Port),
            nameof(SshSecret.Font),
            nameof(SshSecret.EnableTraditionalAlgorithms),
            nameof(SshSecret.AuthenticationMethod),
            nameof(SshSecret.DisableCompression),
            nameof(SshSecret.UserName),
            nameof(SshSecret.PortForwards),
            nameof(SshSecret.SkipMainWindowHostKeyVerification),
            nameof(SshSecret.LaunchFileTransfer),
        };

        /// <summary>
        /// Ten flags, matching the two name lists by count and passed to the copy.
        /// </summary>
        private static readonly bool[] SshDefaultSettingsTrue = new[]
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
            false
        };

        /// <summary>
        /// Static initializers run in textual order, so this must stay below the list it reads. The
        /// field shadows the SshProperties model class inside this class.
        /// </summary>
        private static readonly PropertyInfo[] SshProperties = QuickConnectIgnoreUserProperties
            .Select(_ => typeof(SshSecret).GetProperty(_)).ToArray();

        private void ConnectionMap(ExternalSecret source, SshSecret destination)
        {
            // Resolved from the MvvmCross container on every map, so the settings provider must be
            // registered before any mapping runs.
            var settings = Mvx.IoCProvider.GetSingleton<IUserSettingsProvider>().UserSettings.SshSettings;

            SecretProfile.CopyProperties(
                source,
                destination,
                settings,
                SshProperties,
                QuickConnectIgnoreUserProperties_EnableIgnore,
                SshDefaultSettingsTrue);

            // Runs after the copy, so any user name or password it wrote is discarded and the
            // result keeps neither.
            destination.UserName = null;
            destination.Password = null;
        }



        /// <summary>
        /// AutoMapper calls this once member mapping is done, which means Credentials is already
        /// set.
        /// </summary>
        private void MapAfter(ExternalSecret source, SshSecret destination)
        {
            ConnectionMap(source, destination);
        }

        #endregion Private Methods
    }
}
