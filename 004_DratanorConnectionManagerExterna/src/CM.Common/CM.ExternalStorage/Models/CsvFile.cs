using Dratanor.ConnectionManager.Common.Constants;

namespace Dratanor.ConnectionManager.ExternalStorage.Models
{

    /// <summary>
    /// Provides settings for accessing CSV files.
    /// </summary>
    public class CsvFile : StorageSettings
    {
        /// <summary>
        /// A flag that indicates that the file contains the header in the first row.
        /// </summary>
        public bool HasHeader
        {
            get; set;
        }

        /// <summary>
        /// A dictionary containing all the column names as a keys and their respective positions within the header as a values.
        /// <remarks>If the header is not provided the positions are represented as zero-based index of the row.</remarks>
        /// <remarks>Can contain a bitwise flag value in conjunction with the column position.</remarks>
        /// </summary>
        public Dictionary<string, int> Mappings
        {
            get; set;
        }

        /// <summary>
        /// A secret type of the supplied values.
        /// </summary>
        public SecretType SecretType
        {
            get; set;
        }

        /// <summary>
        /// A column delimiter symbol.
        /// </summary>
        public string Delimeter
        {
            get; set;
        }

        /// <summary>
        /// The raw content of the file's header or an empty string if there is no such.
        /// </summary>
        public string[] Header
        {
            get; set;
        }

        public bool IsDevolutionCsv
        {
            get; set;
        }
    }

    /// <summary>
    /// Adds no settings of its own and carries only the inherited Files list.
    /// </summary>
    public class DevolutionsCsvFile : StorageSettings
    {
    }
}
