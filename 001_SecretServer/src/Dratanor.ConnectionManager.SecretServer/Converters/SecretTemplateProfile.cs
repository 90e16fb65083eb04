/*
 * AutoMapper mappings that turn a raw template record into a SecretTemplate, then a SecretTemplate
 * into a connection type.
 */
using AutoMapper;
using Dratanor.ConnectionManager.SecretServer.Models;

namespace Dratanor.ConnectionManager.SecretServer.Converters
{
    internal class SecretTemplateProfile : Profile
    {
        public SecretTemplateProfile()
        {
            // Only Id (the numeric id as a string) and Name are set; every other SecretTemplate
            // member keeps its default.
            CreateMap<Models.SecretServer.SecretTempleteRecord, SecretTemplate>()
                .ForMember(m => m.Id, opt => opt.MapFrom(r => r.id.ToString()))
                .ForMember(m => m.Name, opt => opt.MapFrom(r => r.name))
                .ForAllOtherMembers(m => m.Ignore());
            // the explorer's connection types (SecretRepositoryAdapter.GetEntitiesConnectionTypes): one per template
            CreateMap<SecretTemplate, Common.Models.SecretServerEntityConnectionType>()
                .ForMember(m => m.TemplateId, opt => opt.MapFrom(t => t.Id));
        }
    }
}
