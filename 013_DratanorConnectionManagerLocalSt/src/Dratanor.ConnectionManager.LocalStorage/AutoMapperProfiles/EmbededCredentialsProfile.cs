/*
 * Defines the embedded-credentials maps that CredentialsProfile dispatches to. Only UserName and
 * Password are carried across and every other member is ignored, so a copy or import leaves the
 * remaining fields at their defaults.
 */
using AutoMapper;
using Dratanor.ConnectionManager.Common.Models.Security;
using Dratanor.ConnectionManager.LocalStorage.Models;
using Dratanor.ConnectionManager.SecureStrings;

namespace LocalStorageServices
{
    internal sealed class EmbededCredentialsProfile : Profile
    {
        public EmbededCredentialsProfile()
        {
            this.CreateMap<EmbededCredentials, EmbededCredentials>()
                .ForMember(m => m.UserName, opt => opt.MapFrom(m => m.UserName))
                .ForMember(m => m.Password, opt => opt.MapFrom(m => m.Password))
                .ForAllOtherMembers(opt => opt.Ignore());

            this.CreateMap<ExportCredentials, EmbededCredentials>()
                .ForMember(m => m.UserName, opt => opt.MapFrom(m => m.UserName))
                .ForMember(m => m.Password, opt => opt.MapFrom(m => m.Password.ToSecStr()))
                .ForAllOtherMembers(opt => opt.Ignore());
        }
    }
}
