/*
 * Holds the converted entities together with a count of the records that failed conversion.
 */
using Dratanor.ConnectionManager.Common.Models;
using System.Collections.Generic;

namespace Dratanor.ConnectionManager.ExternalStorage.Models
{
    class ExternalStorageContent : IExternalStorageContent
    {
        public List<SecretRepositoryEntity> Entities { get; set; }
        public int FailedToConvertRecordsCount { get; set; }
    }
}
