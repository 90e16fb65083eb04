/*
 * Plain settable holder for the converted secret entities and the number of records that could not
 * be converted.
 */
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.ExternalStorage;

namespace Mappings
{
    internal class ExternalContent : IExternalStorageContent
    {
        public List<SecretRepositoryEntity> Entities
        {
            get; set;
        }

        public int FailedToConvertRecordsCount
        {
            get; set;
        }
    }
}
