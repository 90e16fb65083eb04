using Dratanor.ConnectionManager.ExternalStorage.Models;
using System;
using System.Threading.Tasks;

namespace Dratanor.ConnectionManager.ExternalStorage
{
    /// <summary>
    /// An interface that defines what is needed to do an import/export
    /// </summary>
    public interface IExternalStorage : IDisposable
    {
        #region Public Methods

        /// <summary>
        /// Takes the base StorageSettings; typed storages also expose a narrower Open through
        /// IExternalStorage&lt;TRequest&gt;.
        /// </summary>
        void Open(StorageSettings request);

        Task<IExternalStorageContent> ReadAllContent();

        #endregion Public Methods
    }
}
