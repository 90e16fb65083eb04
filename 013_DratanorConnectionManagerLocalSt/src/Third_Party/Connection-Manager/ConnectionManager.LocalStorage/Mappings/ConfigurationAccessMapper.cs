/*
 * AutoMapper profile that maps one ConnectionManagerSettings onto another, copying only
 * AllowLocalConnections and AllowSavingSecretServerCredentials; it ignores every other member, so
 * those keep their destination values.
 */
using Dratanor.ConnectionManager.Common.Models;
using AutoMapper;

namespace LocalStorageServices
{
    internal class ConfigurationAccessMapper : Profile
    {
        public ConfigurationAccessMapper()
        {
            CreateMap<ConnectionManagerSettings, ConnectionManagerSettings>()
                .ForMember(dest => dest.AllowLocalConnections, opt => opt.MapFrom(src => src.AllowLocalConnections))
                .ForMember(dest => dest.AllowSavingSecretServerCredentials, opt => opt.MapFrom(src => src.AllowSavingSecretServerCredentials))
                .ForAllOtherMembers(opts => opts.Ignore());
        }
    }
}
