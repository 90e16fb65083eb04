/*
 * Registers an AutoMapper mapping that turns a FolderSummary into a SecretFolder, leaving any
 * unmapped SecretFolder members unset.
 */
using AutoMapper;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.SecretServer.Models.SecretServer;

namespace Dratanor.ConnectionManager.SecretServer.Converters
{
    internal class SecretFolderProfile : Profile
    {
        public SecretFolderProfile()
        {
            // A ParentFolderId of -1 maps to null. In FolderPath, "/" becomes "." before "\"
            // becomes "/", so "\A\B/C" yields "A/B.C" without mixing original slashes into
            // separators.
            CreateMap<FolderSummary, SecretFolder>()
                .ForMember(x => x.Id, y => y.MapFrom(z => z.Id.ToString()))
                .ForMember(x => x.Name, y => y.MapFrom(z => z.FolderName))
                .ForMember(x => x.ParentFolderId, y => y.MapFrom(z => z.ParentFolderId == -1 ? null : z.ParentFolderId.ToString()))
                .ForMember(x => x.FolderPath, y => y.MapFrom(z => z.FolderPath.TrimStart('\\').Replace('/', '.').Replace('\\', '/')))
                .ForAllOtherMembers(x => x.Ignore());
        }
    }
}
