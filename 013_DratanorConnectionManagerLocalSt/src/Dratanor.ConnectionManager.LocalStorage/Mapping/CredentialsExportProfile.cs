/*
 * Defines AutoMapper mappings that turn each kind of credentials into one export shape, copying
 * only the fields that kind carries and leaving other export members at their defaults.
 */
using System;
using AutoMapper;
using Dratanor.ConnectionManager.Common.Models.Security;
using Dratanor.ConnectionManager.LocalStorage.Models;
using static Dratanor.ConnectionManager.Common.Models.Security.EmbededCredentials;

namespace LocalStorageServices
{
    internal sealed class CredentialsExportProfile : Profile
    {
        public CredentialsExportProfile()
        {
            // The Include calls let a map from a Credentials-typed value apply the derived map
            // below that matches the object's runtime type.
            CreateMap<Credentials, ExportCredentials>()
                .Include<SecretServerCredentials, ExportCredentials>()
                .Include<InheritedCredentials, ExportCredentials>()
                .Include<EmbededCredentials, ExportCredentials>();

            // Only the type is exported here, because ForAllOtherMembers ignores every other
            // destination member.
            CreateMap<InheritedCredentials, ExportCredentials>()
            .ForMember(dest => dest.Type, opts => opts.MapFrom(src => src.CredentialsType))
            .ForAllOtherMembers(opt => opt.Ignore());

            CreateMap<SecretServerCredentials, ExportCredentials>()
            .ForMember(dest => dest.Type, opts => opts.MapFrom(src => src.CredentialsType))
            .ForMember(dest => dest.SecretId, opts => opts.MapFrom(src => src.SecretId))
            .ForMember(dest => dest.SecretName, opts => opts.MapFrom(src => src.SecretName))
            .ForMember(dest => dest.SecretServerUrl, opts => opts.MapFrom(src => src.SecretServerUrl))
            .ForMember(dest => dest.SecretTemplateName, opts => opts.MapFrom(src => src.SecretTemplateName))
            .ForAllOtherMembers(opt => opt.Ignore());

            CreateMap<EmbededCredentials, ExportCredentials>()
            .ForMember(dest => dest.Type, opts => opts.MapFrom(src => src.CredentialsType))
            .ForMember(dest => dest.UserName, opts => opts.MapFrom(src => src.UserName))
            .ForMember(dest => dest.Password, opts => opts.MapFrom(src => src.Password != null ? src.Password.GetPlainText() : null))
            .ForAllOtherMembers(opt => opt.Ignore());
        }
    }
}
