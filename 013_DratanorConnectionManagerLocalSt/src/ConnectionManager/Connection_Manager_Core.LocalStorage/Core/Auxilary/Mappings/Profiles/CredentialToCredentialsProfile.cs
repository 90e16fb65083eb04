/*
 * Defines AutoMapper maps that produce SecretServerCredentials, either by copying another
 * SecretServerCredentials or by building one from ExportCredentials. The export source has no
 * repository id, so after its members are copied the id is found by matching the secret server URL
 * against the registered Secret Server repositories. Destination members not named in a map are
 * ignored.
 */
using System.Linq;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces.Repository;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Models.Security;
using Dratanor.ConnectionManager.LocalStorage.Models;
using MvvmCross;

namespace LocalStorageServices
{
    internal sealed class CredentialMappingProfile : AutoMapper.Profile
    {
        public CredentialMappingProfile()
        {
            // Copies only the five listed members; with all others ignored, any other destination
            // values stay unchanged.
            CreateMap<SecretServerCredentials, SecretServerCredentials>()
                .ForMember(x => x.SecretRepositoryId, x => x.MapFrom(p => p.SecretRepositoryId))
                .ForMember(x => x.SecretId, x => x.MapFrom(p => p.SecretId))
                .ForMember(x => x.SecretName, x => x.MapFrom(p => p.SecretName))
                .ForMember(x => x.SecretServerUrl, x => x.MapFrom(p => p.SecretServerUrl))
                .ForMember(x => x.SecretTemplateName, x => x.MapFrom(p => p.SecretTemplateName))
                .ForAllOtherMembers(x => x.Ignore());


            CreateMap<ExportCredentials, SecretServerCredentials>()
                .ForMember(x => x.SecretServerUrl, m => m.MapFrom(c => c.SecretServerUrl))
                .ForMember(x => x.SecretId, m => m.MapFrom(c => c.SecretId))
                .ForMember(x => x.SecretName, m => m.MapFrom(c => c.SecretName))
                .ForMember(x => x.SecretTemplateName, m => m.MapFrom(c => c.SecretTemplateName))
                .AfterMap((source, destination) =>
                {
                    // Resolved from the IoC container on every mapping, so the provider must be
                    // registered before any export is mapped.
                    var secretServerRepositoryService =
                        Mvx.IoCProvider.GetSingleton<ISecretRepositoriesProvider>();
                    // The URL comparison ignores case, and a null source URL is compared as empty;
                    // when nothing matches, FirstOrDefault yields null and the id becomes null.
                    var repositoryId = secretServerRepositoryService
                        .GetRepositories(SecretRepositoryType.SecretServer)
                        .FirstOrDefault(c =>
                            string.Compare((c as SecretServerRepository).Url, source.SecretServerUrl ?? string.Empty, true) == 0)?.Id;
                    destination.SecretRepositoryId = repositoryId;
                })
                .ForAllOtherMembers(x => x.Ignore());


        }
    }
}
