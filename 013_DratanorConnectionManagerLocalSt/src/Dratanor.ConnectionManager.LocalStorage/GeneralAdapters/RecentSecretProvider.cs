/*
 * Gives access to the recent-secret list held in local storage. Every call first requires the
 * storage to be loaded and throws InvalidOperationException if it is not, then hands the work to
 * the storage. Create and delete save right away, while the read saves nothing.
 */
using Dratanor.ConnectionManager.Common.Interfaces.RecentSecrets;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.LocalStorage;
using System;
using System.Collections.Generic;

namespace LocalStorageServices
{
    class RecentSecretProvider : IRecentSecretProvider
    {
        private readonly ILocalStorage _localStorage;

        public RecentSecretProvider(ILocalStorage localStorage)
        {
            this._localStorage = localStorage;
        }

        public RecentSecret CreateRecentSecret(RecentSecret secret)
        {
            if (!_localStorage.IsLoaded)
            {
                throw new InvalidOperationException();
            }

            // The caller gets back the instance the storage returns, not the argument passed in,
            // and the add is saved before it is returned.
            RecentSecret secretToReturn = _localStorage.AddRecentSecret(secret);
            _localStorage.Save();

            return secretToReturn;
        }

        public void DeleteRecentSecret(RecentSecret secret)
        {
            if (!_localStorage.IsLoaded)
            {
                throw new InvalidOperationException();
            }

            _localStorage.DeleteRecentSecret(secret);
            _localStorage.Save();
        }

        public IEnumerable<RecentSecret> GetRecentSecrets()
        {
            if (!_localStorage.IsLoaded)
            {
                throw new InvalidOperationException();
            }

            return _localStorage.GetRecentSecrets();
        }
    }
}
