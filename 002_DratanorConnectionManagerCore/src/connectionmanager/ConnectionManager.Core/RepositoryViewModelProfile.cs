/*
 * An AutoMapper profile that maps a SecretRepository to a RepositoryViewModel by calling the view
 * model's constructor rather than setting its properties.
 */
using AutoMapper;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;

//Dont change this namespaces will cause the issues with validations and translations
namespace Dratanor.ConnectionManager.Core.Converters
{
    public class RepositoryViewModelProfile : Profile
    {
        public RepositoryViewModelProfile()
        {
            // The id, name, isAutoload, isLocked and isUnlocking constructor parameters take the
            // matching source properties, and repository takes the source object itself.
            // ForAllOtherMembers ignores every remaining destination member, so AutoMapper neither
            // sets nor validates them.
            CreateMap<SecretRepository, RepositoryViewModel>()
                .ForCtorParam("id", x => x.MapFrom(s => s.Id))
                .ForCtorParam("name", x => x.MapFrom(s => s.Name))
                .ForCtorParam("isAutoload", x => x.MapFrom(s => s.IsAutoload))
                .ForCtorParam("isLocked", x => x.MapFrom(s => s.IsLocked))
                .ForCtorParam("isUnlocking", x => x.MapFrom(s => s.IsUnlocking))
                .ForCtorParam("repository", x => x.MapFrom(s => s))
                .ForAllOtherMembers(x => x.Ignore());
        }
    }
}
