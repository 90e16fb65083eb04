/*
 * Template filter that adds password type ids and a flag for including secret counts to
 * SecretTempleteFilter.
 */
namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    class SecretTemplateFilter : SecretTempleteFilter
    {

        public SecretTemplateFilter()
        {
        }

        public object passwordTypeIds { get; set; }

        public bool includeSecretCount { get; set; }
    }
}
