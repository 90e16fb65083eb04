/*
 * Credentials of the inherited kind, holding a path string and an optional nested Credentials
 * object.
 */
using Dratanor.ConnectionManager.SecretServer.Models;
using System.Collections.Generic;

namespace Dratanor.ConnectionManager.Common.Models.Security
{
    public class InheritedCredentials : Credentials
    {
        public InheritedCredentials() : base(CredentialsType.Inherited)
        {
        }

        public Credentials Credentials { get; set; }
        public string InheritedFullPath { get; set; }

        /// <summary>
        /// InheritedFullPath always comes first. The nested credentials add only a user name, and
        /// only when they are EmbededCredentials; their password adds nothing. Example: a nested
        /// embedded "admin" gives two entries, while a nested secret-server credential or none
        /// gives one.
        /// </summary>
        public override IEnumerable<SecretProperty> GetProperties()
        {
            List<SecretProperty> properties = new List<SecretProperty>();
            properties.Add(new SecretProperty { Name = "InheritedFullPath", Value = InheritedFullPath });
            if (this.Credentials != null)
            {
                if (this.Credentials is EmbededCredentials embededCredentials)
                {
                    properties.Add(new SecretProperty { Name = "EmbededCredentialsUserName", Value = embededCredentials.UserName });
                }
            }
            return properties;
        }
    }
}
