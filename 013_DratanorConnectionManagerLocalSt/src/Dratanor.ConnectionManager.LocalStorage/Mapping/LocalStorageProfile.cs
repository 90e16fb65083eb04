using AutoMapper;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Models.Security;
using Dratanor.ConnectionManager.LocalStorage.Models;
using Dratanor.ConnectionManager.SecureStrings;

namespace LocalStorageServices
{
    /// <summary>
    /// The maps the local storage uses at run time that no other profile declares:
    /// the clones of its entities and the export/import file entries.
    /// </summary>
    internal sealed class LocalStorageProfile : Profile
    {
        public LocalStorageProfile()
        {
            CreateMap<SecretFolder, SecretFolder>();
            CreateMap<RdpSecret, RdpSecret>();
            CreateMap<SshSecret, SshSecret>();
            CreateMap<LocalRepository, LocalRepository>();
            CreateMap<InheritedCredentials, InheritedCredentials>();

            CreateMap<ExportCredentials, InheritedCredentials>()
                .ForAllOtherMembers(opt => opt.Ignore());

            CreateMap<SecretFolder, ExportFolder>();
            CreateMap<ExportFolder, SecretFolder>();

            // what the export does not hold keeps the user's connection settings, as a new connection does
            CreateMap<ExportSecret, RdpSecret>()
                .ConstructUsing((s, context) => context.Mapper.Map<RdpSecret>(UserSettings.RdpSettings))
                .ForMember(d => d.Password, opt => opt.MapFrom(s => s.Password != null ? s.Password.ToSecStr() : null));
            CreateMap<ExportSecret, SshSecret>()
                .ConstructUsing((s, context) => context.Mapper.Map<SshSecret>(UserSettings.SshSettings))
                .ForMember(d => d.Password, opt => opt.MapFrom(s => s.Password != null ? s.Password.ToSecStr() : null));

            CreateMap<SettingsContent, UserSettings>()
                .ConvertUsing(s => s.UserSettings);
        }

        private static UserSettings UserSettings => MvvmCross.Mvx.IoCProvider.GetSingleton<IUserSettingsProvider>().UserSettings;
    }
}
