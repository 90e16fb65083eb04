/*
 * Defines an AutoMapper profile that fills a SecretServerSecretViewModel from a SecretData,
 * copying its error, properties, launchers and checkout flags, keeping the source object itself
 * and ignoring every other member.
 */
using AutoMapper;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using Dratanor.ConnectionManager.SecretServer.Constants;
using Dratanor.ConnectionManager.SecretServer.Models;
using MvvmCross.ViewModels;

namespace Dratanor.ConnectionManager.Core.Converters
{
    public class SecretServerSecretViewModelProfile : Profile
    {
        public SecretServerSecretViewModelProfile()
        {
            // Because of the closing ForAllOtherMembers Ignore, any new view model property stays
            // unset until a ForMember is added here.
            CreateMap<SecretData, SecretServerSecretViewModel>()
                .ForMember(x => x.AccessSecretError, opt => opt.MapFrom(ser => ser.AccessSecretError))
                .ForMember(x => x.Properties, opt => opt.MapFrom(ser => ser.Properties))
                .ForMember(x => x.Launchers, opt => opt.MapFrom(ser => ser.Launchers))
                .ForMember(x => x.SecretData, opt => opt.MapFrom(ser => ser))
                .ForMember(x => x.Name, opt =>
                {
                    // An empty or null SecretName skips this mapping, so the destination keeps its
                    // existing Name.
                    opt.PreCondition(ser => !string.IsNullOrEmpty(ser.SecretName));
                    opt.MapFrom(ser => ser.SecretName);
                })
                // Generated properties derived from SecretData
                .ForMember(x => x.IsCheckInEnabled, opt => opt.MapFrom(ser => ser.IsCheckedOutByMe))
                .ForMember(x => x.ExtendCheckOutAvailable, opt => opt.MapFrom(ser => ser.ExtendCheckOutAvailable))
                .ForAllOtherMembers(opt => opt.Ignore());
        }
    }
}
