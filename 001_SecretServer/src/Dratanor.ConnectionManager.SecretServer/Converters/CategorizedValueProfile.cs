/*
 * Defines an AutoMapper profile that builds a CategorizedValue from any ICategorizedListItemValue
 * implementation, so callers can map through the interface.
 */
using AutoMapper;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.SecretServer.Models.SecretServer;

namespace Dratanor.ConnectionManager.SecretServer.Converters
{
    internal class CategorizedValueProfile : Profile
    {
        public CategorizedValueProfile()
        {
            CreateMap<ICategorizedListItemValue, CategorizedValue>()
                .ForMember(dest => dest.Category, opt => opt.MapFrom(src => src.Category))
                .ForMember(dest => dest.Value, opt => opt.MapFrom(src => src.Value))
                .ForAllOtherMembers(m => m.Ignore());
        }
    }
}
