/*
 * Credentials of the secret-server kind, described by repository, secret, template and server
 * strings.
 */
using Dratanor.ConnectionManager.SecretServer.Models;
using System.Collections.Generic;

namespace Dratanor.ConnectionManager.Common.Models.Security
{
    public class SecretServerCredentials : Credentials
    {
        public SecretServerCredentials() : base(CredentialsType.SecretServer)
        {
        }

        public string SecretRepositoryId { get; set; }

        public string SecretId { get; set; }
        public string SecretName { get; set; }
        public string SecretTemplateName { get; set; }
        public string SecretServerUrl { get; set; }
        public string SecretTempleteName { get; set; }

        /// <summary>
        /// Only SecretName is listed. The IDs, URL and template names stay out of the result, and a
        /// null SecretName is passed through unchanged.
        /// </summary>
        public override IEnumerable<SecretProperty> GetProperties()
        {
            return new List<SecretProperty> { new SecretProperty { Name = "SecretName", Value = SecretName } };
        }
    }
}
