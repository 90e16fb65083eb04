namespace Dratanor.ConnectionManager.ExternalStorage.Models
{

    /// <summary>
    /// Provides properties and methods for accessing the files.
    /// </summary>
    public class StorageSettings
    {
        /// <summary>
        /// The list of file paths to import.
        /// </summary>
        public List<string> Files
        {
            // RdpFileStorage.Open rejects a null or empty list and any nonexistent path.
            get; set;
        }
    }
}
