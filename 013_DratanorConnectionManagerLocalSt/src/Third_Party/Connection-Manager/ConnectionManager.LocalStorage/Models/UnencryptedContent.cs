/*
 * Holds version strings, an optional OS type and backup time, and lists of SecretRepository
 * connections and recent secrets. The constructor starts both lists empty. Unlike Content, it has
 * no local repository and no user settings.
 */
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Models;
using System;
using System.Collections.Generic;

namespace Dratanor.ConnectionManager.LocalStorage.Models
{
    internal sealed class UnencryptedContent
    {
        public UnencryptedContent()
        {
            Connections = new List<SecretRepository>();
            RecentSecrets = new List<RecentSecret>();
        }

        public string Version { get; set; }        
        public OsType? OsType { get; set; }
        public string CmVersion { get; set; }
        public DateTime? BackupTime { get; set; }
        public List<SecretRepository> Connections { get; set; }
        public List<RecentSecret> RecentSecrets { get; set; }

    }
}
