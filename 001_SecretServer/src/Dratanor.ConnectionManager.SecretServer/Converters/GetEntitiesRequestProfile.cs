/*
 * Defines an AutoMapper mapping from GetEntitiesRequest onto the same type that copies eleven
 * named request members (filter, folder, paging, sorting, connection type and secret flags) one to
 * one.
 */
using AutoMapper;
using Dratanor.ConnectionManager.Common.Models;

namespace Dratanor.ConnectionManager.SecretServer.Converters;

class GetEntitiesRequestProfile : Profile
{
    public GetEntitiesRequestProfile()
    {
        // With ForAllOtherMembers ignoring everything unlisted, a mapped copy carries only these
        // eleven values, and any other member keeps the destination's own value; a new property
        // must be added here to be copied.
        CreateMap<GetEntitiesRequest, GetEntitiesRequest>()
            .ForMember(r => r.FilterText, r => r.MapFrom(r => r.FilterText))
            .ForMember(r => r.Folder, r => r.MapFrom(r => r.Folder))
            .ForMember(r => r.IncludeSubfolders, r => r.MapFrom(r => r.IncludeSubfolders))
            .ForMember(r => r.Offset, r => r.MapFrom(r => r.Offset))
            .ForMember(r => r.PageSize, r => r.MapFrom(r => r.PageSize))
            .ForMember(r => r.ReturnSecretsOnly, r => r.MapFrom(r => r.ReturnSecretsOnly))
            .ForMember(r => r.ScrollToEntity, r => r.MapFrom(r => r.ScrollToEntity))
            .ForMember(r => r.SortColumn, r => r.MapFrom(r => r.SortColumn))
            .ForMember(r => r.SortDirection, r => r.MapFrom(r => r.SortDirection))
            .ForMember(r => r.ConnectionType, r => r.MapFrom(r => r.ConnectionType))
            .ForMember(r => r.ReturnOnlySharedSecrets, r => r.MapFrom(r => r.ReturnOnlySharedSecrets))
            .ForAllOtherMembers(m => m.Ignore());
    }
}
