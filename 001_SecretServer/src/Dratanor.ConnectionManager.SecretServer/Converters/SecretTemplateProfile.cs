using AutoMapper;
using Dratanor.ConnectionManager.SecretServer.Models;

namespace Dratanor.ConnectionManager.SecretServer.Converters
{
    internal class SecretTemplateProfile : Profile
    {
        public SecretTemplateProfile()
        {
            CreateMap<Models.SecretServer.SecretTempleteRecord, SecretTemplate>()
                .ForMember(m => m.Id, opt => opt.MapFrom(r => r.id.ToString()))
                .ForMember(m => m.Name, opt => opt.MapFrom(r => r.name))
                .ForAllOtherMembers(m => m.Ignore());
        }
    }
}
