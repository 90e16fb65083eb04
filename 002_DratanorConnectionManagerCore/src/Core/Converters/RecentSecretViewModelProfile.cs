using AutoMapper;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;

namespace Dratanor.ConnectionManager.Core.Converters
{
    // The recent list's rows, as RecentConnectionsViewModel maps them (written from the view model and RecentSecret): the
    // recent secret itself, its name, connection time and type; a hybrid connection (a local one with Secret Server
    // credentials) shows the credentials' vault and template, as RecentSecretProfile records them.
    public class RecentSecretViewModelProfile : Profile
    {
        public RecentSecretViewModelProfile()
        {
            CreateMap<RecentSecret, RecentSecretViewModel>()
                .ForMember(viewModel => viewModel.Secret, expression => expression.Ignore())
                .ForMember(viewModel => viewModel.Type, expression => expression.MapFrom(secret => secret.RecentSecretType))
                .ForMember(viewModel => viewModel.ConnectionSource, expression => expression.MapFrom(secret => secret.IsHybridSecret ? secret.SecretServerRepositoryName : secret.SecretRepositoryName))
                .ForMember(viewModel => viewModel.ConnectionType, expression => expression.MapFrom(secret => secret.IsHybridSecret ? secret.SecretServerTempleteName : secret.RecentSecretType.ToString()))
                .AfterMap((secret, viewModel) => viewModel.Secret = secret);
        }
    }
}
