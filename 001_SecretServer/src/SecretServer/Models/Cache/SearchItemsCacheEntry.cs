/*
 * Cache entry for one search: the secrets loaded so far, the paging offset and total, a flag for a
 * complete load, and a lock of its own.
 */
using Dratanor.ConnectionManager.Common.Models;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Dratanor.ConnectionManager.SecretServer.Models.Cache
{
    internal sealed class SearchItemsCacheEntry
    {
        public List<SecretServerSecret> Items { get; set; } = new List<SecretServerSecret>();

        /// <summary>
        /// Stamped with local time when the entry is constructed.
        /// </summary>
        public DateTime CreationTime { get; set; } = DateTime.Now;

        /// <summary>
        /// Starts with one free slot and a maximum of one, so it acts as a mutual-exclusion lock
        /// for this entry.
        /// </summary>
        public SemaphoreSlim SyncObject { get; set; } = new SemaphoreSlim(1, 1);

        public int Offset { get; set; }

        public bool LoadedAllItems { get; set; }

        public int Total { get; set; }
    }
}
