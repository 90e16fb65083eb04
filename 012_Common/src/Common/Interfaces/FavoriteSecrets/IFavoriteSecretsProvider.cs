/*
 * Contract for listing favorite secrets and folders page by page, marking one or many entities
 * favorite or not, and clearing cached favorites.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Models;

namespace Dratanor.ConnectionManager.Common.Interfaces.FavoriteSecrets
{
    public interface IFavoriteSecretsProvider
    {
        Task<GetEntitiesResult> GetFavorites(GetEntitiesRequest request);
        Task<SecretRepositoryEntity> Favorite(SecretRepositoryEntity entity, bool isFavorite);
        Task<IEnumerable<SecretRepositoryEntity>> Favorite(IEnumerable<SecretRepositoryEntity> entities, bool isFavorite);
        Task ClearCache();
    }
}
