/*
 * Holds search text typed as object and a flag to include inactive entries.
 */
namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    class SecretTempleteFilter
    {
        public object searchText { get; set; }
        public bool includeInactive { get; set; }
    }
}
