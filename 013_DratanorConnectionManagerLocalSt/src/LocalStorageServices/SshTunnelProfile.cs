/*
 * Defines an AutoMapper profile that maps one SshTunnel to another, transferring only the local
 * port, destination server and destination port.
 */
using AutoMapper;
using Dratanor.ConnectionManager.Common.Models;

namespace LocalStorageServices
{
    internal class SshTunnelProfile : Profile
    {
        public SshTunnelProfile()
        {
            // Every other member is ignored, so unlisted properties keep their existing values on
            // the destination object.
            CreateMap<SshTunnel, SshTunnel>()
                .ForMember(dest => dest.LocalPort, opt => opt.MapFrom(src => src.LocalPort))
                .ForMember(dest => dest.DestinationServer, opt => opt.MapFrom(src => src.DestinationServer))
                .ForMember(dest => dest.DestinationPort, opt => opt.MapFrom(src => src.DestinationPort))
                .ForAllOtherMembers(opt => opt.Ignore());
        }
    }
}
