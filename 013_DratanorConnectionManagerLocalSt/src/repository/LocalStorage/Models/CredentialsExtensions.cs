/*
 * Defines the credential kinds and the credential records stored in export files.
 * ExportCredentials carries both the current and the misspelled template-name properties, so
 * import can copy older files forward. The Secret Server subclass adds numeric ids and a server
 * URL.
 */
using Dratanor.ConnectionManager.Common.Models.Security;
using Dratanor.ConnectionManager.LocalStorage.Models;

namespace Dratanor.ConnectionManager.LocalStorage.Models
{
    /// <summary>
    /// The values are set explicitly and there is no member with value 1.
    /// </summary>
    public enum CredentialsType
    {
        EmbeddedPassword = 0,
        PamLocalAccount = 2,
        ManagedAccount = 3
    }
    
    public class ExportCredentials 
    {
        public CredentialsType CredentialsType { get; set; }
        public string SecretTemplateName { get; set; }

        public string SecretTempleteName { get ; set ; }
          
        public int? SecretTemplateId { get; set; }
       
        #nullable enable
        public string SecretRepositoryId { get; set; }

        #nullable disable
    }
    public class ExportSecretServerCredentials: ExportCredentials
    {
        
        #nullable enable

        
        public int? FolderId { get; set; }

        #nullable disable

        public int? SecretId { get; set; }

        #nullable enable
        public string SecretServerUrl { get; set; }

        #nullable disable
    }
}
