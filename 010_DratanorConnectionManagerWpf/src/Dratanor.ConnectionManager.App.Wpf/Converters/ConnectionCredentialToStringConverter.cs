/*
 * Binds CredentialsType enum values through EnumToLocalizedStringConverter and adds no members of
 * its own.
 */
using Dratanor.ConnectionManager.Common.Models.Security;

namespace Dratanor.ConnectionManager.Wpf.Converters
{
    public class ConnectionCredentialToStringConverter : EnumToLocalizedStringConverter<CredentialsType>
    {
    }
}
