/*
 * Sets up AutoMapper self-maps for UserSettings and TabNamingSettings, so that one instance can be
 * copied onto another while only the chosen members carry over.
 */
using AutoMapper;
using Dratanor.ConnectionManager.Common.Models;

namespace LocalStorageServices
{
    /// <summary>
    /// The profile for mapping UserSettings class
    /// </summary>
    internal class UserSettingsMappingProfile : Profile
    {
        /// <summary>
        /// Ctor
        /// </summary>
        public UserSettingsMappingProfile()
        {
            // Only the RDP, SSH and tab naming settings are copied. Every other UserSettings
            // member is ignored, so a member added later is not copied until it is mapped here.
            CreateMap<UserSettings, UserSettings>()
                .ForMember(us => us.RdpSettings, opt => opt.MapFrom(ent => ent.RdpSettings))
                .ForMember(us => us.SshSettings, opt => opt.MapFrom(ent => ent.SshSettings))
                .ForMember(us => us.TabNamingSettings, opt => opt.MapFrom(ent => ent.TabNamingSettings))
                .ForAllOtherMembers(x => x.Ignore());

            // This map is used for the nested TabNamingSettings copy, and only its two display
            // flags are transferred.
            CreateMap<TabNamingSettings, TabNamingSettings>()
                .ForMember(x => x.DisplayServerNameBeforeSecretName, opt => opt.MapFrom(x => x.DisplayServerNameBeforeSecretName))
                .ForMember(x => x.ReplaceLocalSecretNameWithMapped, opt => opt.MapFrom(x => x.ReplaceLocalSecretNameWithMapped))
                .ForAllOtherMembers(x => x.Ignore());
        }
    }
}
