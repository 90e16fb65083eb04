/*
 * Adapts a generic secret-repository interface to a remote secret server: read calls go through a
 * per-repository cache supplied by a cache manager, and favorite changes go to the server through
 * an access client. Connect must run first, because it stores the repository that every later
 * GetCache and ResetCache call receives, and it connects the client. Operations that create,
 * update, move, copy or delete throw NotSupportedException. GetEntities pages folders first and
 * then secrets into one listing, and AutoMapper turns cache records into the model types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Dratanor.ConnectionManager.Common.Exceptions;
using Dratanor.ConnectionManager.Common.Interfaces.Repository;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.SecretServer.Models;

namespace Dratanor.ConnectionManager.SecretServer
{
	internal class SecretRepositoryAdapter
		: ISecretRepositoryAdapter
	{
		/// <summary>
		/// Built once from the constructor's factory, and used for Connect and for the favorite
		/// requests.
		/// </summary>
		private readonly IAccessSecretServerAlgorythm accessSecretServer;
		private readonly IMapper mapper;
		private readonly ISecretServerRepositoryCacheManager secretServerRepositoryCacheManager;

		/// <summary>
		/// Set only by Connect, so it stays null until then, and it is the key passed to each
		/// cache-manager call.
		/// </summary>
		private SecretServerRepository repository;

		public SecretRepositoryAdapter(
			Func<IAccessSecretServerAlgorythm> client,
			IMapper mapper,
			ISecretServerRepositoryCacheManager secretServerRepositoryCacheManager)
		{
			// The factory runs once here, so the adapter keeps one client for its whole lifetime.
			accessSecretServer = client.Invoke();
			this.mapper = mapper;
			this.secretServerRepositoryCacheManager = secretServerRepositoryCacheManager;
		}

		#region ISecretRepositoryAdapter

		public Task Connect(SecretRepository repository)
		{
			// The `as` cast stores null when the argument is not a SecretServerRepository, yet the
			// client's Connect still gets the original argument.
			this.repository = repository as SecretServerRepository;
			return accessSecretServer.Connect(repository);
		}

		public Task<SecretFolder> CreateFolder(SecretFolder folderToCreate)
		{
			throw new NotSupportedException();
		}

		public Task<Secret> CreateSecret(Secret secret)
		{
			throw new NotSupportedException();
		}

		public Task DeleteFolder(SecretFolder folder)
		{
			throw new NotSupportedException();
		}

		public Task DeleteSecret(Secret secret)
		{
			throw new NotSupportedException();
		}

		public async Task<IEnumerable<SecretFolder>> GetChildFolders(SecretFolder folder)
		{
			// The cache is fetched on every call instead of being kept, so a reset made by
			// RefreshFoldersCache takes effect on the next read.
			var cache = await secretServerRepositoryCacheManager.GetCache(repository).ConfigureAwait(false);

			var result = await cache.GetChildFolders(folder);

			return result.ToList();
		}

		public Task<IEnumerable<SecretFolder>> GetChildFolders()
		{
			// Forwards a null folder; how the cache reads null is up to the cache.
			return GetChildFolders(null);
		}

		public Task<IEnumerable<Secret>> GetChildSecrets(SecretFolder folder)
		{
			throw new NotSupportedException();
		}

		public Task<IEnumerable<Secret>> GetChildSecrets()
		{
			throw new NotSupportedException();
		}

		public async Task<SecretFolder> GetFolder(string id)
		{
			var cache = await secretServerRepositoryCacheManager.GetCache(repository).ConfigureAwait(false);
			return await cache.GetFolder(id);
		}

		public Task<IEnumerable<SecretFolder>> GetFolders()
		{
			throw new NotSupportedException();
		}

		public Task<Secret> GetSecret(string id)
		{
			throw new NotSupportedException();
		}

		public Task<SecretFolder> UpdateFolder(SecretFolder folder)
		{
			throw new NotSupportedException();
		}

		public Task<Secret> UpdateSecret(Secret secret)
		{
			throw new NotSupportedException();
		}

		public Task<Secret> MoveSecret(SecretFolder destinationFolder, Secret secret)
		{
			throw new NotSupportedException();
		}

		public Task<SecretFolder> MoveFolder(SecretFolder destinationFolder, SecretFolder folder)
		{
			throw new NotSupportedException();
		}

		public async Task RefreshFoldersCache()
		{
			// Folder refresh resets the whole cache through the manager, whereas favorites and
			// shared secrets update parts of the existing cache.
			await secretServerRepositoryCacheManager.ResetCache(repository);
		}

		public async Task RefreshFavoritesCache()
		{
			var cache = await secretServerRepositoryCacheManager.GetCache(repository).ConfigureAwait(false);
			await cache.UpdateFavoritesCache().ConfigureAwait(false);
		}

		public async Task RefreshSharedSecretsCache()
		{
			var cache = await secretServerRepositoryCacheManager.GetCache(repository).ConfigureAwait(false);
			await cache.UpdateSharedSecretsCache().ConfigureAwait(false);
		}

		private async Task<Tuple<List<SecretFolder>, int>> GetChildFoldersPage(
			ISecretServerRepositoryCache cache,
			GetEntitiesRequest request)
		{
			// Asks the cache for items 0 through Offset+PageSize and cuts the page out locally;
			// for example, Offset 40 and PageSize 20 fetch 60 folders and keep items 40 to 59.
			// Item2 is taken as the total folder count.
			var folders = await cache
				.GetFolders(request, 0, request.Offset + request.PageSize);

			var foldersPage = mapper.Map<IEnumerable<SecretFolder>>(
				folders.Item1.Skip(request.Offset).Take(request.PageSize));
			return new Tuple<List<SecretFolder>, int>(foldersPage.ToList(), folders.Item2);
		}

		private async Task<Tuple<List<SecretServerSecret>, int>> GetChildSecretPage(
			ISecretServerRepositoryCache cache,
			GetEntitiesRequest request,
			int skip,
			int take)
		{
			// Unlike the folder path, skip and take go straight to the cache, and Item2 is taken
			// as the total secret count.
			var secrets = await cache.GetItems(request, skip, take);
			return new Tuple<List<SecretServerSecret>, int>(
				mapper.Map<IEnumerable<SecretServerSecret>>(secrets.Item1).ToList(), secrets.Item2);
		}

		public async Task<GetEntitiesResult> GetEntities(GetEntitiesRequest request)
		{
			// A sort column is required, and a null or empty one throws before the cache is
			// touched.
			if (string.IsNullOrEmpty(request.SortColumn))
			{
				throw new ArgumentException(Resources.SortColumnIsNotSpecified);
			}

			var cache = await secretServerRepositoryCacheManager.GetCache(repository).ConfigureAwait(false);

			// Secrets-only mode pages secrets with Offset and PageSize as given, and the total
			// counts secrets alone.
			if (request.ReturnSecretsOnly)
			{
				var secrets = await GetChildSecretPage(cache, request, request.Offset, request.PageSize);
				var result = new GetEntitiesResult
				{
					Entities = secrets.Item1.ToList<SecretRepositoryEntity>(),
					TotalCount = secrets.Item2
				};
				return result;
			}

			var entities = new List<SecretRepositoryEntity>();
			var foldersPage = await GetChildFoldersPage(cache, request);
			var folders = foldersPage.Item1;
			var totalCount = foldersPage.Item2;
			entities.AddRange(folders);
			// When folders leave room on the page, secrets fill the remaining slots.
			if (entities.Count() < request.PageSize)
			{
				// If the page holds folders, secrets start at 0; if not, the page lies past all
				// folders, so the secret offset is Offset minus the folder total. Example: with 15
				// folders and PageSize 10, Offset 10 gives folders 10 to 14, then skip 0 and take
				// 5; Offset 20 gives no folders, then skip 5 and take 10.
				var skip = entities.Count() > 0? 0: request.Offset - totalCount;
				var take = request.PageSize - entities.Count();
				var secrets = await GetChildSecretPage(cache, request, skip, take);
				entities.AddRange(secrets.Item1);
				// The reported total is the folder total plus the secret total, which keeps
				// combined paging consistent.
				totalCount += secrets.Item2;
			}

			var allEntities = new GetEntitiesResult
			{
				Entities = entities,
				TotalCount = totalCount
			};

			return allEntities;
		}

		public async Task<IEnumerable<SecretRepositoryEntity>> GetFavorites()
		{
			var cache = await secretServerRepositoryCacheManager.GetCache(repository).ConfigureAwait(false);
			var entities = new List<SecretRepositoryEntity>();

			// Favorite secrets are placed before favorite folders in the returned list.
			entities.AddRange(mapper.Map<IEnumerable<SecretServerSecret>>(await cache.GetFavoriteSecrets()));

			entities.AddRange(mapper.Map<IEnumerable<SecretFolder>>(await cache.GetFavoriteFolders()));

			return entities;
		}

		public async Task<SecretRepositoryEntity> FavoriteEntity(SecretRepositoryEntity entity, bool isFavorite)
		{
			var cache = await secretServerRepositoryCacheManager.GetCache(repository).ConfigureAwait(false);

			if (entity is SecretFolder folder)
			{
				// Item1 is compared with the requested state; on a mismatch it throws before the
				// entity or the cache is changed.
				var result = await accessSecretServer.ExecuteRequest(
					() => accessSecretServer.Client.FavoriteFolder(folder.Id, isFavorite))
						.ConfigureAwait(false);
				if (result.Item1 != isFavorite)
				{
					throw new Exception(Resources.FolderFavoriteError);
				}

				entity.IsFavorite = isFavorite;
				// The folder cache is updated from the server's Item2 reply, while the secret
				// branch updates the cache with the local secret object.
				await cache.UpdateFavoriteFolders(result.Item2);
			}
			else if (entity is SecretServerSecret secret)
			{
				var result = await accessSecretServer.ExecuteRequest(
						() => accessSecretServer.Client.FavoriteSecret(secret.Id, isFavorite))
					.ConfigureAwait(false);
				if (result.Item1 != isFavorite)
				{
					throw new Exception(Resources.SecretFavoriteError);
				}
				entity.IsFavorite = isFavorite;
				await cache.UpdateFavoriteSecret(secret);
			}
			else
			{
				// Anything other than a folder or a SecretServerSecret is rejected, and this
				// happens only after the cache has been fetched.
				throw new ArgumentException(Resources.FolderOrSecretIsExpected);
			}

			return entity;
		}

		public Task<Secret> CopySecret(SecretFolder destinationFolder, Secret secret)
		{
			throw new NotSupportedException();
		}

		public Task<SecretFolder> CopyFolder(SecretFolder destinationFolder, SecretFolder folder)
		{
			throw new NotSupportedException();
		}

		public Task DeleteItems(IEnumerable<SecretRepositoryEntity> items)
		{
			throw new NotSupportedException();
		}

		public Task<IEnumerable<SecretRepositoryEntity>> MoveItems(SecretFolder destinationFolder, IEnumerable<SecretRepositoryEntity> items)
		{
			throw new NotSupportedException();
		}

		public Task<IEnumerable<SecretRepositoryEntity>> CopyItems(SecretFolder destinationFolder, IEnumerable<SecretRepositoryEntity> items)
		{
			throw new NotSupportedException();
		}

		public async Task<IEnumerable<SecretRepositoryEntity>> FavoriteEntities(IEnumerable<SecretRepositoryEntity> entities, bool isFavorite)
		{
			var result = new List<SecretRepositoryEntity>();
			foreach (var entity in entities)
			{
				// Entities are processed one at a time; if one throws, the loop stops, entities
				// already changed on the server stay changed, and no list is returned.
				var entityResult = await FavoriteEntity(entity, isFavorite).ConfigureAwait(false);
				result.Add(entityResult);
			}

			return result;
		}

		public async Task<IEnumerable<SecretRepositoryEntity>> GetSharedSecrets()
		{
			var cache = await secretServerRepositoryCacheManager.GetCache(repository).ConfigureAwait(false);
			var entities = new List<SecretRepositoryEntity>();

			entities.AddRange(mapper.Map<IEnumerable<SecretServerSecret>>(await cache.GetSharedSecrets()));

			return entities;
		}

		public async Task<List<SecretRepositoryEntityConnectionType>> GetEntitiesConnectionTypes()
		{
			var cache = await secretServerRepositoryCacheManager.GetCache(repository).ConfigureAwait(false);

			// A fixed connection type, named from resources, always comes first, followed by one
			// mapped entry for each secret template from the cache.
			var allEntitiesConnectionTypes = new List<SecretRepositoryEntityConnectionType>
			{
				new SecretServerEntityConnectionType
				{
					Name = Resources.SecretServerEntityConnectionType
				}
			};

			var secretServerEntityConnectionTypes = await cache.GetSecretTemplates();
			allEntitiesConnectionTypes.AddRange(
				mapper.Map<List<SecretServerEntityConnectionType>>(secretServerEntityConnectionTypes));
			return allEntitiesConnectionTypes;
		}


		public Task<IEnumerable<SecretRepositoryEntity>> MoveItems(
			SecretFolder destinationFolder,
			SecretFolder sourceFolder,
			IEnumerable<string> exceptItems)
		{
			throw new NotSupportedException();
		}

		public Task<IEnumerable<SecretRepositoryEntity>> CopyItems(
			SecretFolder destinationFolder,
			SecretFolder sourceFolder,
			IEnumerable<string> exceptItems)
		{
			throw new NotSupportedException();
		}

		public IEnumerable<SecretRepositoryEntity> GetItemsInFolder(SecretFolder sourceFolder, IEnumerable<string> exceptItems)
		{
			throw new NotSupportedException();
		}

		public Task DeleteItems(SecretFolder sourceFolder, IEnumerable<string> exceptItems)
		{
			throw new NotSupportedException();
		}

		#endregion
	}
}
