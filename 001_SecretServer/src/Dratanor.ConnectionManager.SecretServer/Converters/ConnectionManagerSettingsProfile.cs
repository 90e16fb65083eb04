/*
 * Defines an AutoMapper profile that converts a ConnectionManagerSettingsResponse into
 * ConnectionManagerSettings, carrying over only the two connection permission flags.
 */
using AutoMapper;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.SecretServer.Models.SecretServer;

namespace Dratanor.ConnectionManager.SecretServer.Converters
{
    internal class ConnectionManagerSettingsProfile : Profile
    {
        public ConnectionManagerSettingsProfile()
        {
            CreateMap<ConnectionManagerSettingsResponse, ConnectionManagerSettings>()
                .ForMember(dest => dest.AllowLocalConnections, opt => opt.MapFrom(src => src.allowLocalConnections))
                .ForMember(dest => dest.AllowSavingSecretServerCredentials, opt => opt.MapFrom(src => src.allowSavingCredentials))
                .ForAllOtherMembers(m => m.Ignore());
        }
    }
}
