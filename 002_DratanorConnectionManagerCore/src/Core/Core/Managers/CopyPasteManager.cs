/*
 * Keeps one shared clipboard selection of secret repository entities together with whether it was
 * copied or cut. Copy, Cut and Reset replace or clear that selection under a single-slot
 * semaphore, then publish a CopyPasteCommandChangedMessage carrying this manager. Readers call
 * GetCurrentCommand to get the mode and a snapshot list taken under the same lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Constants;
using Dratanor.ConnectionManager.Core.Messages;
using MvvmCross.Plugin.Messenger;

namespace Dratanor.ConnectionManager.Core.Managers;

public class CopyPasteManager : ICopyPasteManager
{
    /// <summary>
    /// Written together with _selectedAction under _lock, so both are set or both are null.
    /// </summary>
    private List<SecretRepositoryEntity>? _models;
    private ItemCommandType? _selectedAction;
    private readonly IMvxMessenger _messenger;
    /*
     * Privates 
     */
    private readonly SemaphoreSlim _lock = new(1, 1);

    /*
     * Constructors
     */
    public CopyPasteManager(IMvxMessenger messenger)
    {
        _messenger = messenger;
    }

    /*
     * Properties
     */
    public bool HasData => _selectedAction.HasValue;

    /*
     * Methods
     */
    public async Task Copy(IEnumerable<SecretRepositoryEntity> entities)
    {
        // Calling Any enumerates the sequence once, and it is enumerated again when copied below;
        // empty or null input throws before any state changes or message is sent.
        if (entities == null || !entities.Any())
        {
            throw new ArgumentException($"{nameof(entities)} must have value.");
        }

        await _lock.WaitAsync().ConfigureAwait(false);
        try
        {
            _selectedAction = ItemCommandType.Copy;
            // Copying into a new list keeps the stored selection separate from later changes to
            // the caller's collection.
            _models = new List<SecretRepositoryEntity>(entities);
            _models.ForEach(x => { });
        }
        finally
        {
            _lock.Release();
        }

        // Published after the lock is released, so handlers that call back into this manager do
        // not wait on the semaphore.
        _messenger.Publish(new CopyPasteCommandChangedMessage(this));
    }

    public async Task Cut(IEnumerable<SecretRepositoryEntity> entities)
    {
        if (entities == null || !entities.Any())
        {
            throw new ArgumentException($"{nameof(entities)} must have value.");
        }

        await _lock.WaitAsync().ConfigureAwait(false);
        try
        {
            // Cut differs from Copy only in the mode recorded here.
            _selectedAction = ItemCommandType.Cut;
            _models = new List<SecretRepositoryEntity>(entities);
            _models.ForEach(x => { });
        }
        finally
        {
            _lock.Release();
        }

        _messenger.Publish(new CopyPasteCommandChangedMessage(this));
    }

    public async Task Reset()
    {
        await _lock.WaitAsync().ConfigureAwait(false);
        try
        {
            _models = null;
            _selectedAction = null;
        }
        finally
        {
            _lock.Release();
        }

        _messenger.Publish(new CopyPasteCommandChangedMessage(this));
    }

    public async Task<Tuple<ItemCommandType?, List<SecretRepositoryEntity>?>> GetCurrentCommand()
    {
        await _lock.WaitAsync().ConfigureAwait(false);
        try
        {
            // Returns a fresh list so callers cannot change the stored selection; the list is null
            // unless both fields are set.
            return new(
                _selectedAction,
                (_models != null && _selectedAction != null)
                    ? new List<SecretRepositoryEntity>(_models)
                    : null);

        }
        finally
        {
            _lock.Release();
        }
    }

}
