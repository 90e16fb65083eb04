/*
 * Enum of credential kinds: None, Embedded, Inherited and SecretServer.
 */
namespace Dratanor.ConnectionManager.Common.Models.Security
{
    public enum CredentialsType
    {
        None,
        Embedded,
        Inherited,
        SecretServer
    }
}
