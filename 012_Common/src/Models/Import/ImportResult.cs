/*
 * Collects an import's output: the converted entities, nested string result lists, success and
 * failure counts, and two file paths. Nothing here keeps the counts in step with Entities.
 */
using System.Collections.Generic;

namespace Dratanor.ConnectionManager.Common.Models.Import
{
    public sealed class ImportResult
    {
        public List<SecretRepositoryEntity> Entities { get; set; }

        public List<List<string>> ImportResults { get; set; }

        public int SuccessConvertedRecordsCount { get; set; }

        public int FailedToConvertRecordsCount { get; set; }

        public string PathToDefaults { get; set; }
        public string PathToFailed { get; set; }
    }
}
