using Dratanor.ConnectionManager.Common.Constants;
using System.ComponentModel;

namespace Dratanor.ConnectionManager.Common.Models
{
    /// <summary>
    /// Paging request: Offset rows are skipped, then PageSize items are taken. For example, Offset
    /// 40 with PageSize 20 asks for items 41 to 60.
    /// </summary>
    public class GetEntitiesRequest
    {
        /// <summary>
        ///   The number of rows to skip before retrieving.
        /// </summary>
        public int Offset { get; set; }

        /// <summary>
        ///   The total number of items to retrieve.
        /// </summary>
        public int PageSize { get; set; }

        /// <summary>
        ///   The sort direction, ascending or descending.
        /// </summary>
        public ListSortDirection SortDirection { get; set; }

        /// <summary>
        ///   Text to filter on.
        /// </summary>
        public string FilterText { get; set; }

        /// <summary>
        ///   The Column to sort upon.
        /// </summary>
        public string SortColumn { get; set; }

        /// <summary>
        ///   Whether or not folders should be considered.
        /// </summary>
        public bool ReturnSecretsOnly { get; set; }

        /// <summary>
        ///   The folder to retrieve secrets from.
        /// </summary>
        public SecretFolder Folder { get; set; }

        /// <summary>
        /// The Entity you wish to scroll to.
        /// </summary>
        public SecretRepositoryEntity ScrollToEntity { get; set; }
        
        /// <summary>
        /// Include subfolders
        /// </summary>
        public bool IncludeSubfolders { get; set; }
        /// <summary>
        /// Whether or not to filter the results to only secrets that are shared Secret Server secrets.
        /// </summary>
        public bool ReturnOnlySharedSecrets { get; set; }

        /// <summary>
        /// A non-nullable enum, so an unset request carries the enum's zero value.
        /// </summary>
        public SecretRepositoryEntityConnectionType ConnectionType { get; set; }

        /// <summary>
        /// A reference type with no initializer, so it is null unless a caller assigns it.
        /// </summary>
        public string[] TemplatesList { get; set; }

        public bool LoadAllTemplates { get; set; }
    }
}
