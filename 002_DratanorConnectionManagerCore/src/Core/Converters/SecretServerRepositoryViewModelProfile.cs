/*
 * Configures an AutoMapper profile that turns a SecretServerRepository model into its navigation
 * view model, mapping six properties by name and passing the whole source as the Repository
 * member.
 */
using AutoMapper;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;

namespace Dratanor.ConnectionManager.Core.Converters;

public class SecretServerRepositoryViewModelProfile : Profile
{
    public SecretServerRepositoryViewModelProfile()
    {
        // Repository maps from the source itself rather than one of its properties.
        // ForAllOtherMembers ignores every other destination property, so a property newly added
        // to the view model stays unset until it is mapped here.
        CreateMap<SecretServerRepository, SecretServerRepositoryViewModel>()
            .ForMember(destination => destination.Id, member => member.MapFrom(source => source.Id))
            .ForMember(destination => destination.Name, member => member.MapFrom(source => source.Name))
            .ForMember(destination => destination.Url, member => member.MapFrom(source => source.Url))
            .ForMember(destination => destination.PlatformUrl, member => member.MapFrom(source => source.PlatformUrl))
            .ForMember(destination => destination.IsLocked, member => member.MapFrom(source => source.IsLocked))
            .ForMember(destination => destination.UserName, member => member.MapFrom(source => source.UserName))
            .ForMember(destination => destination.Repository, member => member.MapFrom(source => source))
            .ForAllOtherMembers(member => member.Ignore());

    }
}
