/*
 * Maps Content to UnencryptedContent and back with AutoMapper, copying the same six members in
 * each direction. The constructor registers both maps on this profile.
 */
namespace LocalStorageServices
{
    using AutoMapper;
    using Dratanor.ConnectionManager.LocalStorage.Models;

    internal class ContentMappingProfile
        : Profile
    {
        public ContentMappingProfile()
        {
            // Repositories is copied into Connections, the one member whose name differs.
            // ForAllOtherMembers ignores every other destination member, so those members are not
            // mapped and validation does not report them.
            this.CreateMap<Content, UnencryptedContent>()
                .ForMember(x => x.OsType, opt => opt.MapFrom(x => x.OsType))
                .ForMember(x => x.Version, opt => opt.MapFrom(x => x.Version))
                .ForMember(x => x.Connections, opt => opt.MapFrom(x => x.Repositories))
                .ForMember(x => x.RecentSecrets, opt => opt.MapFrom(x => x.RecentSecrets))
                .ForMember(x => x.CmVersion, opt => opt.MapFrom(x => x.CmVersion))
                .ForMember(x => x.BackupTime, opt => opt.MapFrom(x => x.BackupTime))
                .ForAllOtherMembers(opt => opt.Ignore());

            // This mirrors the map above, with Connections copied back into Repositories. A member
            // added to either type is skipped silently until it is listed in both maps.
            this.CreateMap<UnencryptedContent, Content>()
                .ForMember(x => x.OsType, opt => opt.MapFrom(x => x.OsType))
                .ForMember(x => x.Version, opt => opt.MapFrom(x => x.Version))
                .ForMember(x => x.Repositories, opt => opt.MapFrom(x => x.Connections))
                .ForMember(x => x.RecentSecrets, opt => opt.MapFrom(x => x.RecentSecrets))
                .ForMember(x => x.CmVersion, opt => opt.MapFrom(x => x.CmVersion))
                .ForMember(x => x.BackupTime, opt => opt.MapFrom(x => x.BackupTime))
                .ForAllOtherMembers(opt => opt.Ignore());
        }
    }
}
