using System.Collections.Generic;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Models.Import;
using Dratanor.ConnectionManager.LocalStorage.Models;

namespace Dratanor.ConnectionManager.LocalStorage
{
    /// <summary>
    /// Defines methods for export/import Connection Manager's local storage data (Secrets, Folders)
    /// </summary>
    public interface IExportImportLocalStorage
    {
        /// <summary>
        /// Gets an Id of local repository
        /// </summary>
        string LocalRepositoryId { get; }

        /// <summary>
        /// Exports Secrets and their folders to xml file
        /// </summary>
        /// <param name="fileName">Full path to exporting file</param>
        /// <param name="source">SecretsRepositoryEntity for export to file</param>
        /// <param name="options">Export custom settings</param>
        Task Export(string fileName, SecretRepositoryEntity source = null, ExportOptions options = null);

        /// <summary>
        /// Exports Secrets and their folders to xml file
        /// </summary>
        /// <param name="fileName">Full path to exporting file</param>
        /// <param name="source">Alternative collection of folders for exporting</param>
        /// <param name="options">Export custom settings</param>
        Task Export(string fileName, IEnumerable<SecretRepositoryEntity> source, ExportOptions options = null);

        /// <summary>
        /// Imports Secrets and their folders from the xml file to Secret storage 
        /// </summary>
        /// <param name="fileName">Full path to importing file</param>
        /// <param name="target">Target folder to import all secrets</param>
        /// <param name="options">Import custom settings</param>
        /// <returns>Result of the import</returns>
        Task<ImportResult> Import(string fileName, SecretFolder target = null, ImportOptions options = null);

        /// <summary>
        /// Imports Secrets specified folders to Secret storage 
        /// </summary>
        /// <param name="secrets">Secrets collection to import</param>
        /// <param name="folders">Folders collection to import</param>
        /// <param name="target">Target folder to import all secrets</param>
        /// <param name="append">Append secrets to existing folders instead of create each time new folder</param>
        /// <returns>Result of the import</returns>
        Task<ImportResult> Import(IEnumerable<Secret> secrets, IEnumerable<SecretFolder> folders = null, SecretFolder target = null, bool append = false);
    }
}
