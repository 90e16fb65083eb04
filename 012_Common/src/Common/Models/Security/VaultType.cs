/*
 * Enum of vault kinds, with Unknown as the default zero value.
 */
using Dratanor.ConnectionManager.SecureStrings;

namespace Dratanor.ConnectionManager.Common.Models.Security
{
    public enum VaultType
    {
        Unknown,

        Platform,

        SecretServerOnPrem,

        SecretServerCloud,
    }
}
