/*
 * Defines AutoMapper mappings that turn two kinds of launched-secret source objects into
 * LaunchedSecretData. Each mapping copies the service GUID, session GUID and API version, derives
 * the launcher type, and rebuilds the SOAP service URL; other destination members are left
 * unmapped.
 */
using System;
using AutoMapper;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.SecretServer.Models;
using Dratanor.ConnectionManager.SecretServer.Models.SecretServer;

namespace Dratanor.ConnectionManager.SecretServer.Converters
{
    internal class LaunchedSecretDataProfile : Profile
    {
        public LaunchedSecretDataProfile()
        {
            CreateMap<LaunchedSecretRecord, LaunchedSecretData>()
                .ForMember(dst => dst.SoapServiceGuid, opt => opt.MapFrom(src => src.guid))
                .ForMember(dst => dst.SecretServerSessionGuid, opt => opt.MapFrom(src => src.sessionGuid))
                .ForMember(dst => dst.LauncherType,opt=>opt.MapFrom(src => src.launcherType.ToSecretType(src.launcherTypeId)))
                .ForMember(dst => dst.SecretServerApiVersion, opt => opt.MapFrom(src=> src.apiVersion))
                .ForMember(dst => dst.SoapServiceUrl, opt => opt.MapFrom(src =>
                    Uri.UnescapeDataString(src.encodedUrl).ToLowerInvariant()
                        .Replace("service{0}", string.Format("/{0}", (object)src.apiVersion))
                        .Replace("soap{0}", string.Format("/{0}", (object)src.apiVersion))))
                .ForAllOtherMembers(m =>{ m.Ignore(); });

            // Same URL rebuild as above, but ToSecretType gets 0 as its second argument instead of
            // a type id taken from the source.
            CreateMap<ProtocolHandlerLauncherSecret, LaunchedSecretData>()
                .ForMember(dst => dst.SoapServiceUrl, opt => opt.MapFrom(src =>
                    Uri.UnescapeDataString(src.Url).ToLowerInvariant()
                        .Replace("service{0}", string.Format("/{0}", src.ApiVersion))
                        .Replace("soap{0}", string.Format("/{0}", src.ApiVersion))))
                .ForMember(dst => dst.SoapServiceGuid, opt => opt.MapFrom(src => src.Guid))
                .ForMember(dst => dst.SecretServerSessionGuid, opt => opt.MapFrom(src => src.SessionGuid))
                .ForMember(dst => dst.SecretServerApiVersion, opt => opt.MapFrom(src => src.ApiVersion))
                .ForMember(dst => dst.LauncherType,
                    opt => opt.MapFrom(src => src.LauncherType.ToSecretType(0)))
                .ForAllOtherMembers(m => { m.Ignore(); });

        }

    }
}
