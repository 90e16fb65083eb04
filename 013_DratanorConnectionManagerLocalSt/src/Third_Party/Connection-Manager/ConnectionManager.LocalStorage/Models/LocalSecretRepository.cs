/*
 * Groups an Id with lists of SecretFolder and Secret objects; the constructor starts both lists
 * empty so items can be added to them at once, while Id starts null.
 */
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Models;
using System.Collections.Generic;

 namespace Dratanor.ConnectionManager.LocalStorage.Models
{
    internal sealed class LocalSecretRepository
    {
        public LocalSecretRepository()
        {
            Folders = new List<SecretFolder>();
            Secrets = new List<Secret>();
        }

        public string Id { get; set; }
        public List<SecretFolder> Folders { get; set; }
        public List<Secret> Secrets { get; set; }
    }
}
