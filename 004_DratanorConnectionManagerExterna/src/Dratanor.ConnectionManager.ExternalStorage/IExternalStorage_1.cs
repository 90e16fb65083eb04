using Dratanor.ConnectionManager.Common.Models.Import;
using Dratanor.ConnectionManager.ExternalStorage.Models;
using Dratanor.ConnectionManager.SecureStrings;


using Dratanor.ConnectionManager.Common.Models;

namespace Dratanor.ConnectionManager.ExternalStorage
{
    /// <summary>
    /// The base generic interface that is the contract for storage types.
    /// </summary>
    public interface IExternalStorage<TRequest> : IExternalStorage where TRequest : StorageSettings
    {
        #region Public Methods

        /// <summary>
        /// Adds a typed overload; implementers must still satisfy the untyped Open inherited from
        /// IExternalStorage.
        /// </summary>
        void Open(TRequest request);

        #endregion Public Methods
    }
}
