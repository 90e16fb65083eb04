/*
 * Defines an AutoMapper profile that turns a SiteSelection into an AdSite, copying the lowercase
 * siteId and siteName fields into Id and Name.
 */
using AutoMapper;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.SecretServer.Models.SecretServer;

namespace Dratanor.ConnectionManager.SecretServer.Converters
{
    internal class AdSiteProfile : Profile
    {
        public AdSiteProfile()
        {
            CreateMap<SiteSelection, AdSite>()
                .ForMember(dest => dest.Id, opt => opt.MapFrom(src => src.siteId))
                .ForMember(dest => dest.Name, opt => opt.MapFrom(src => src.siteName))
                .ForAllOtherMembers(m => m.Ignore());
        }
    }
}
