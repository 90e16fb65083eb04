using Dratanor.ConnectionManager.Common.Models;

using System.Collections.Generic;

namespace Dratanor.ConnectionManager.ExternalStorage
{
    /// <summary>
    /// Using this as the return type of IESM, this is simpler than 2-3 generics that the interface requires
    /// </summary>
    public interface IExternalStorageContent
    {
        #region Public Properties

        List<SecretRepositoryEntity> Entities { get; set; }

        /// <summary>
        /// Kept beside Entities so one return value carries both the converted records and the
        /// failure tally.
        /// </summary>
        int FailedToConvertRecordsCount { get; set; }

        #endregion Public Properties
    }
}
