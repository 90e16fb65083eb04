/*
 * Gathers the stored state: CmVersion and Version strings, an optional backup time and OS type,
 * the repository list, the local repository, recent secrets and user settings. The constructor
 * starts both lists empty; LocalRepository and UserSettings start null.
 */
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Models;
using System;
using System.Collections.Generic;


namespace Dratanor.ConnectionManager.LocalStorage.Models
{
    internal class Content
    {
        public Content()
        {
            Repositories = new List<SecretRepository>();
            RecentSecrets = new List<RecentSecret>();
        }
        public string Version { get; set; }
        public string CmVersion { get; set; }
        public DateTime? BackupTime { get; set; }
        public OsType? OsType { get; set; }
        public List<SecretRepository> Repositories { get; set; }
        public LocalSecretRepository LocalRepository { get; set; }        
        public List<RecentSecret> RecentSecrets { get; set; }
        public UserSettings UserSettings { get; set; }
    }
}
