using AutoMapper;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;

namespace Dratanor.ConnectionManager.Core.Converters
{
    /// <summary>
    /// The recent list's rows (RecentConnectionsViewModel maps the stored recent secrets to them), written from the view
    /// model's members and what RecentSecretProfile records: the vault a hybrid connection uses is its source, a Secret
    /// Server template its type.
    /// </summary>
    public class RecentSecretViewModelProfile : Profile
    {
        public RecentSecretViewModelProfile()
        {
            CreateMap<RecentSecret, RecentSecretViewModel>()
                .ForMember(d => d.Secret, m => m.MapFrom(f => f))
                .ForMember(d => d.Name, m => m.MapFrom(f => f.Name))
                .ForMember(d => d.ConnectedOn, m => m.MapFrom(f => f.ConnectedOn))
                .ForMember(d => d.Type, m => m.MapFrom(f => f.RecentSecretType))
                .ForMember(d => d.ConnectionSource, m => m.MapFrom(f => f.IsHybridSecret ? f.SecretServerRepositoryName : f.SecretRepositoryName))
                .ForMember(d => d.ConnectionType, m => m.MapFrom(f => f.SecretServerTempleteName ?? f.RecentSecretType.ToString()))
                .ForAllOtherMembers(m => m.Ignore());
        }
    }
}
