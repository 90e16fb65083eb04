/*
 * Runs folder and bookmark operations for secret repositories, each against an adapter obtained by
 * sending an AssembleRepoAdapterRequest over the event bus. Folder operations use the adapter for
 * the folder's own repository id. Bookmark operations always use the adapter for id 0, cast to
 * LocalRepositoryAdapter. Most public methods hold an AppWaitState for their whole run and push
 * the helper onto the thread pool with Task.Run, awaiting it so that exceptions reach the caller.
 */
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Dratanor.ConnectionManager.Common.Interfaces.Repository;
using Dratanor.ConnectionManager.Core.Clients.Repository.Events;
using Dratanor.ConnectionManager.Core.Utils;
using Dratanor.ConnectionManager.Common.Models;
using Microsoft.Extensions.Logging.Abstractions;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Common.Exceptions;

namespace Dratanor.ConnectionManager.Core.SecretRepositories;

internal class RepositoryAssemblyService : IRepositoryAssemblyService
{
    /// <summary>
    /// Only used to request repository adapters; no events are published from here.
    /// </summary>
    private readonly IEventBus _eventBus;
    private readonly ILogger<RepositoryAssemblyService> _logger;

    public RepositoryAssemblyService(IEventBus eventBus, ILogger<RepositoryAssemblyService> logger)
    {
        _eventBus = eventBus;
        _logger = logger;
    }

    public async Task<IEnumerable<SecretRepositoryEntity>> FilterGetFoldersAsync(SecretFolder folder)
    {
        _logger.LogInformation($"IsInProcess");
        // Disposed by the using declaration when the method exits, so the wait indicator stays up
        // until the background task finishes, throws, or the null check below throws.
        using var state = await AppWaitState.CreateWaitState("Getting folder...");
        IEnumerable<SecretRepositoryEntity>? responsePage = new List<SecretRepositoryEntity>();
        // The lambda overwrites the local list with the helper's result; it is read only after the
        // task is awaited, so the assignment has completed by then.
        var task = Task.Run(async () => responsePage = await GetFilteredFolders(folder));
        await task;
        // A null result becomes a RemoteConnectionException with ConnectionState.Aborted, wrapping
        // an AccessViolationException as the inner exception.
        if (responsePage == null)
        {
            throw new RemoteConnectionException(
                "Could not successfully get filtered folders. Please check that the features are enabled and are setup properly.",
                ConnectionState.Aborted,
                new AccessViolationException("Could not successfully get filtered folders.")
            );        
        }
        _logger.LogInformation($"IsSuccessful");
        return responsePage;
    }

    public async Task AddFolderAsync(SecretFolder folder)
    {
        _logger.LogInformation($"IsInProcess");
        using var state = await AppWaitState.CreateWaitState("Getting folder...");
        // The entity returned by CreateFolder is discarded; callers only learn of success or an
        // exception.
        var task = Task.Run(async () => await CreateFolder(folder));
        await task;
        _logger.LogInformation($"IsSuccessful");
    }

    public async Task EditFolderAsync(SecretFolder folder)
    {
        _logger.LogInformation($"IsInProcess");
        using var state = await AppWaitState.CreateWaitState("Getting folder...");
        var task = Task.Run(async () => await UpdateFolder(folder));
        await task;
        _logger.LogInformation($"IsSuccessful");
    }

    /// <summary>
    /// Unlike the other bookmark operations, no wait state is shown here.
    /// </summary>
    public async Task<IEnumerable<SecretRepositoryEntity>> GetBookmarksAsync()
    {
        IEnumerable<SecretRepositoryEntity>? response = new List<SecretRepositoryEntity>();
        var task = Task.Run(async () => response = await RetrieveBookmarks());
        await task;
        return response;
    }

    public async Task AddBookmarkAsync(SecretBookmark bookmark)
    {
        using var state = await AppWaitState.CreateWaitState("Adding bookmark...");
        var task = Task.Run(async () => await CreateBookmark(bookmark));
        await task;
    }

    public async Task DeleteBookmarkAsync(SecretBookmark bookmark)
    {
        using var state = await AppWaitState.CreateWaitState("Deleting bookmark...");
        var task = Task.Run(async () => await RemoveBookmark(bookmark));
        await task;
    }

    public async Task EditBookmark(SecretBookmark bookmark)
    {
        using var state = await AppWaitState.CreateWaitState("Editing bookmark...");
        var task = Task.Run(async () => await UpdateBookmark(bookmark));
        await task;
    }

    #region Helpers

    private async Task<IEnumerable<SecretRepositoryEntity>> GetFilteredFolders(SecretFolder folder)
    {
        var page = new List<SecretRepositoryEntity>();
        var adapter = await CreateRepositoryAdapter(folder.SecretRepositoryId);
        // Drains the adapter's async stream completely, so the caller gets one fully buffered list
        // rather than a lazy sequence.
        await foreach (var filteredFolder in adapter.GetFiltered(folder))
        {
            page.Add(filteredFolder);
        }
        return page;
    }

    private async Task<SecretRepositoryEntity?> CreateFolder(SecretFolder folder)
    {
        var adapter = await CreateRepositoryAdapter(folder.SecretRepositoryId);
        var folderEntity = await adapter.CreateFolder(folder);
        return folderEntity;
    }

    private async Task<SecretFolder> UpdateFolder(SecretFolder folder)
    {
        var adapter = await CreateRepositoryAdapter(folder.SecretRepositoryId);
        var folderEntity = await adapter.UpdateFolder(folder);
        return folderEntity;
    }

    private async Task<IEnumerable<SecretRepositoryEntity>?> RetrieveBookmarks()
    {
        var adapter = await CreateLocalRepositoryAdapter();
        // The local adapter's bookmark calls are synchronous, so each is wrapped in Task.Run here
        // and in the helpers below.
        return await Task.Run(() => adapter.RetrieveBookmarks());
    }

    private async Task CreateBookmark(SecretBookmark bookmark)
    {
        // Before the upsert, the bookmark's SecretFolderId is overwritten with 0, whatever the
        // caller set. UpdateBookmark does not reset it, so an edited bookmark keeps its folder id.
        var repoId = 0;
        bookmark.SecretFolderId = repoId;
        var adapter = await CreateLocalRepositoryAdapter();
        await Task.Run(() => adapter.UpsertBookmark(bookmark));
    }

    private async Task RemoveBookmark(SecretBookmark bookmark)
    {
        var adapter = await CreateLocalRepositoryAdapter();
        await Task.Run(() => adapter.DeleteBookmark(bookmark));
    }

    private async Task UpdateBookmark(SecretBookmark bookmark)
    {
        var adapter = await CreateLocalRepositoryAdapter();
        await Task.Run(() => adapter.UpsertBookmark(bookmark));
    }

    private async Task<ISecretRepositoryAdapter> CreateRepositoryAdapter(int repositoryId)
    {
        // The adapter is taken from the response's Adapter property for the given repository id.
        return (await _eventBus.Request<AssembleRepoAdapterResponse>(new AssembleRepoAdapterRequest(repositoryId))).Adapter;
    }

    private async Task<LocalRepositoryAdapter> CreateLocalRepositoryAdapter()
    {
        // Repository id 0 selects the local adapter. The cast throws InvalidCastException if the
        // response carries any other adapter type.
        var response = await _eventBus.Request<AssembleRepoAdapterResponse>(new AssembleRepoAdapterRequest(0));
        return (LocalRepositoryAdapter)response.Adapter;
    }
    #endregion
}
