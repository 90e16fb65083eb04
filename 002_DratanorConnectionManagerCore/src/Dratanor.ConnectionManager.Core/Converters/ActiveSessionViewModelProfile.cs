/*
 * Builds an AutoMapper map from a session view model to an active-session entry, copying its
 * display fields, secret and secret name, and linking back to the source.
 */
using Dratanor.ConnectionManager.Core.ViewModels.Sessions;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using AutoMapper;

namespace Dratanor.ConnectionManager.Core.Converters
{
	public class ActiveSessionViewModelProfile: Profile
	{
		public ActiveSessionViewModelProfile()
		{
            CreateMap<ISessionViewModel, ActiveSessionViewModel>()
                .ForMember(d => d.Text, m => m.MapFrom(f => f.Text))
                .ForMember(d => d.SecretName, m => m.MapFrom(f => f.Secret.Name))
                .ForMember(d => d.SessionId, m => m.MapFrom(f => f.SessionId))
                .ForMember(d => d.Secret, m => m.MapFrom(f => f.Secret))
                .ForMember(d => d.ScreenShot, m => m.MapFrom(f => f.ScreenShot))
				.ForMember(d => d.CreatedOn, m => m.MapFrom(f => f.CreatedOn))
                .ForMember(d => d.SessionViewModel, m => m.MapFrom(f => f))
                .ForAllOtherMembers(m => m.Ignore());
        }
	}
}
