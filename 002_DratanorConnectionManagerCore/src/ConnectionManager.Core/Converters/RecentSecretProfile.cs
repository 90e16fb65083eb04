/*
 * Maps a Secret to a RecentSecret with AutoMapper, copying id, repository id, type and name and
 * ignoring every other destination member. After that copy, a post-map step resolves repository
 * names through the IoC container and fills the secret-server template and repository fields,
 * either from the secret itself or from its direct or inherited credentials.
 */
using System;
using AutoMapper;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces.Repository;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Models.Security;
using Dratanor.ConnectionManager.Core.Managers;
using System.Threading.Tasks;
using MvvmCross;

namespace Dratanor.ConnectionManager.Core.Converters
{
    public class RecentSecretProfile : Profile
    {
        public RecentSecretProfile()
        {
            CreateMap<Secret, RecentSecret>()
                .ForMember(dest => dest.Id, opt => opt.MapFrom(src => src.Id))
                .ForMember(dest => dest.SecretRepositoryId, opt => opt.MapFrom(src => src.SecretRepositoryId))
                .ForMember(dest => dest.RecentSecretType, opt => opt.MapFrom(src => src.Type))
                .ForMember(dest => dest.Name, opt => opt.MapFrom(src => src.Name))
                .AfterMap((c, x) => Task.Run(() => AfterMap(c, x)).GetAwaiter().GetResult())
                .ForAllOtherMembers(opt => opt.Ignore());
        }

        private async Task AfterMap(Secret c, RecentSecret x)
        {
            var secretRepositoryProvider = Mvx.IoCProvider.GetSingleton<ISecretRepositoriesProvider>();
            // The name stays null when the provider returns no repository for this id.
            x.SecretRepositoryName = secretRepositoryProvider.GetRepository((c.SecretRepositoryId))?.Name;

            //Check secret Servers
            if (c is SecretServerSecret ss)
            {
                x.SecretServerTempleteName = ss.TempleteName;
                // For a secret-server secret, its own repository doubles as the secret-server
                // repository.
                x.SecretServerRepositoryName = x.SecretRepositoryName;
            }
            else
            {
                // With no credentials, only the repository name is set and IsHybridSecret keeps
                // its default.
                if(c.Credentials != null)
                    switch (c.Credentials.CredentialsType)
                    {
                        case CredentialsType.SecretServer:
                            x.IsHybridSecret = true;
                            var hybridCredentials = c.Credentials as SecretServerCredentials;
                            x.SecretServerTempleteName = hybridCredentials.SecretTemplateName;
                            x.SecretServerRepositoryName = secretRepositoryProvider.GetRepository( hybridCredentials.SecretRepositoryId)?.Name;
                            break;
                        case CredentialsType.Inherited:
                            // Inherited credentials are resolved from the parent the secret
                            // inherits from; the secret counts as hybrid only if the parent's
                            // credentials are of secret-server type.
                            var hybridSecret = await Mvx.IoCProvider.GetSingleton<ILocalRepositoryContentManager>().GetParentCredentialsInheritedFrom(c);
                            if (hybridSecret?.Credentials?.CredentialsType == CredentialsType.SecretServer)
                            {
                                x.IsHybridSecret = true;
                                var inHerits = hybridSecret.Credentials as SecretServerCredentials;
                                x.SecretServerTempleteName = inHerits.SecretTemplateName;
                                x.SecretServerRepositoryName = secretRepositoryProvider.GetRepository(inHerits.SecretRepositoryId)?.Name;
                            }
                            break;
                    }

            }
        }
    }
}
