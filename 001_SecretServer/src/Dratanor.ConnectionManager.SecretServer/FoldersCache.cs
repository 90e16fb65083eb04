/*
 * Keeps an in-memory cache of secret folders in two concurrent maps: a flat table by folder id,
 * and an index from each parent id to that parent's children, with folders that have no parent
 * filed under "-1". Adding a folder puts it in both maps and gives it its own empty child bucket.
 * Tree queries and cascading deletes walk the child index with an explicit stack rather than by
 * recursion.
 */
namespace Dratanor.ConnectionManager.SecretServer
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using Dratanor.ConnectionManager.Common.Models;

    internal sealed class FoldersCache
    {
        public FoldersCache()
        {
        }

        /// <summary>
        /// Flat lookup of every cached folder by its id.
        /// </summary>
        private readonly ConcurrentDictionary<string, SecretFolder> foldersTable = new ConcurrentDictionary<string, SecretFolder>();
        /// <summary>
        /// Maps a parent id to its children, keyed by child id; the "-1" bucket holds the top-level
        /// folders.
        /// </summary>
        private readonly ConcurrentDictionary<string, ConcurrentDictionary<string, SecretFolder>> folderByParentIndex = new ConcurrentDictionary<string, ConcurrentDictionary<string, SecretFolder>>();

        /// <summary>
        /// The folder's own bucket is created first, then the folder is stored, then it is filed
        /// under its parent. Adding an id again overwrites the entry instead of adding a second
        /// copy.
        /// </summary>
        public void AddFolder(SecretFolder folder)
        {
            this.CreateIndex(folder);
            this.foldersTable[folder.Id] = folder;
            this.AddToFolderByParentIndex(folder);
        }

        /// <summary>
        /// Replaces the stored object in the table and in its current parent's bucket if that
        /// bucket exists; no bucket is created here.
        /// </summary>
        public void UpdateFolder(SecretFolder folder)
        {
            this.foldersTable[folder.Id] = folder;
            ConcurrentDictionary<string, SecretFolder> folders;
            if (this.folderByParentIndex.TryGetValue(folder.ParentFolderId ?? "-1", out folders))
            {
                folders[folder.Id] = folder;
            }
        }

        /// <summary>
        /// Unlike TryGetFolder, an unknown id throws instead of returning false.
        /// </summary>
        public SecretFolder GetFolder(string id)
        {
            if (this.foldersTable.TryGetValue(id, out SecretFolder folder))
            {
                return folder;
            }

            throw new Exception("folder not found with id:");
        }

        public bool TryGetFolder(string id, out SecretFolder folder)
        {
            return this.foldersTable.TryGetValue(id, out folder);
        }


        /// <summary>
        /// First detaches the folder from its parent's bucket, then collects the folder and all of
        /// its descendants depth-first. For A with child B and grandchild C, the collected ids are
        /// A, B and C.
        /// </summary>
        public void DeleteFolder(SecretFolder folder)
        {
            string parentFolderId = folder.ParentFolderId ?? "-1";
            if (this.folderByParentIndex.TryGetValue(parentFolderId, out ConcurrentDictionary<string, SecretFolder> indexForFolder))
            {
                indexForFolder.TryRemove(folder.Id, out _);
            }

            var stack = new Stack<string>();
            stack.Push(folder.Id);
            var cascadeDelete = new Stack<string>();
            while (stack.Count > 0)
            {
                string nodeId = stack.Pop();
                cascadeDelete.Push(nodeId);
                if (this.folderByParentIndex.TryGetValue(nodeId, out indexForFolder))
                {
                    // push the items onto stack.
                    indexForFolder.Keys.ToList().ForEach(i =>
                    {
                        stack.Push(i);
                        cascadeDelete.Push(i);
                    });
                }
            }

            // Ids come off in reverse order of collection, so descendants are removed before their
            // ancestors. An id that is already gone fails TryRemove and is skipped, so repeated
            // ids do no harm.
            while (cascadeDelete.Count > 0)
            {
                var nodeId = cascadeDelete.Pop();
                if (this.foldersTable.TryRemove(nodeId, out folder))
                {
                    // Also drops the node's own child bucket, but only when the node was still in
                    // the table.
                    this.folderByParentIndex.TryRemove(nodeId, out indexForFolder);
                }
            }
        }

        /// <summary>
        /// A null folder maps to "-1" and returns the top-level folders; an id with no bucket gives
        /// an empty list.
        /// </summary>
        public List<SecretFolder> GetChildFolders(SecretFolder folder)
        {
            if (this.folderByParentIndex.TryGetValue(folder?.Id ?? "-1", out var indexForFolder))
            {
                return indexForFolder.Values.ToList();
            }

            return new List<SecretFolder>();
        }
        /// <summary>
        /// A null folder returns every cached folder. Otherwise the result holds all descendants
        /// but not the folder itself: for A with child B and grandchild C, it is B and C.
        /// </summary>
        public List<SecretFolder> GetFoldersTree(SecretFolder folder)
        {
            if (folder == null)
            {
                return this.foldersTable.Values.ToList();
            }

            var result = new List<SecretFolder>();
            var stack = new Stack<string>();
            stack.Push(folder.Id);
            while (stack.Count > 0)
            {
                string nodeId = stack.Pop();
                if (this.folderByParentIndex.TryGetValue(nodeId, out var indexForFolder))
                {
                    // push the items onto stack.
                    indexForFolder.Values.ToList().ForEach(f =>
                    {
                        stack.Push(f.Id);
                        result.Add(f);
                    });
                }
            }

            return result;
        }

        /// <summary>
        /// Creates the parent's bucket on first use, so a child can be cached before its parent.
        /// </summary>
        private void AddToFolderByParentIndex(SecretFolder folder)
        {
            ConcurrentDictionary<string, SecretFolder> indexForFolder = null;
            var parentFolderId = folder.ParentFolderId ?? "-1";
            if (!this.folderByParentIndex.TryGetValue(parentFolderId, out indexForFolder))
            {
                this.folderByParentIndex[parentFolderId] = indexForFolder = new ConcurrentDictionary<string, SecretFolder>();
            }

            indexForFolder[folder.Id] = folder;
        }

        /// <summary>
        /// Leaves an existing bucket as it is, so children already filed under this id are kept
        /// when the folder is added again.
        /// </summary>
        private void CreateIndex(SecretFolder folder)
        {
            if (!this.folderByParentIndex.ContainsKey(folder.Id))
            {
                this.folderByParentIndex[folder.Id] = new ConcurrentDictionary<string, SecretFolder>();
            }
        }
    }
}
