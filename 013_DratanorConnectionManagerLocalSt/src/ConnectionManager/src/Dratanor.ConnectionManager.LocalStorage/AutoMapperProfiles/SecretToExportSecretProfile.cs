/*
 * Flattens stored secrets into one export shape with AutoMapper. Because the base Secret map
 * includes the SSH and RDP maps, mapping a Secret uses the map for its runtime subtype. Both
 * subtype maps copy the same eight members and ignore the rest of ExportSecret.
 */
using AutoMapper;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Models.Security;
using Dratanor.ConnectionManager.LocalStorage.Models;
using Dratanor.ConnectionManager.SecureStrings;

namespace LocalStorageServices;

internal sealed class SecretToExportSecretProfile : Profile
{
    public SecretToExportSecretProfile()
    {
        // The Include calls make a Secret that is an SshSecret or RdpSecret use the derived map
        // below.
        CreateMap<Secret, ExportSecret>()
            .Include<SshSecret, ExportSecret>()
            .Include<RdpSecret, ExportSecret>();

        CreateMap<SshSecret, ExportSecret>()
            .ForMember(p => p.Type, opt => opt.MapFrom(p => p.Type))
            .ForMember(p => p.ParentFolderId, opt => opt.MapFrom(p => p.ParentFolderId))
            .ForMember(p => p.Name, opt => opt.MapFrom(p => p.Name))
            .ForMember(p => p.ComputerName, opt => opt.MapFrom(p => p.ComputerName))
            .ForMember(p => p.Password,
                opt => opt.MapFrom(p => p.Password != null ? p.Password.GetPlainText() : null))
            .ForMember(p => p.Port, opt => opt.MapFrom(p => p.Port))
            .ForMember(p => p.UserName, opt => opt.MapFrom(p => p.UserName))
            .ForMember(p => p.Credentials, opt => opt.MapFrom(p => p.Credentials))
            .ForAllOtherMembers(p => p.Ignore());

        // This member list matches the SSH map, so a new ExportSecret member must be added to
        // both.
        CreateMap<RdpSecret, ExportSecret>()
            .ForMember(p => p.Type, opt => opt.MapFrom(p => p.Type))
            .ForMember(p => p.ParentFolderId, opt => opt.MapFrom(p => p.ParentFolderId))
            .ForMember(p => p.Name, opt => opt.MapFrom(p => p.Name))
            .ForMember(p => p.ComputerName, opt => opt.MapFrom(p => p.ComputerName))
            .ForMember(p => p.Password,
                opt => opt.MapFrom(p => p.Password != null ? p.Password.GetPlainText() : null))
            .ForMember(p => p.Port, opt => opt.MapFrom(p => p.Port))
            .ForMember(p => p.UserName, opt => opt.MapFrom(p => p.UserName))
            .ForMember(p => p.Credentials, opt => opt.MapFrom(p => p.Credentials))
            .ForAllOtherMembers(p => p.Ignore());
    }
}
