/*
 * A named connection type for a repository item; the Secret Server subclass adds a TemplateId
 * alongside the name.
 */
namespace Dratanor.ConnectionManager.Common.Models
{
    public class SecretRepositoryEntityConnectionType
    {
        public SecretRepositoryEntityConnectionType()
        {
        }

        public string Name { get; set; }
    }

    public class SecretServerEntityConnectionType : SecretRepositoryEntityConnectionType
    {
        public SecretServerEntityConnectionType()
        {
        }

        public string TemplateId { get; set; }
    }
}
