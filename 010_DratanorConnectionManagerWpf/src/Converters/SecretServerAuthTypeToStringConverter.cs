/*
 * Specializes the shared enum-to-string converter base for SecretServerAuthType values.
 */
namespace Dratanor.ConnectionManager.Wpf.Converters
{
    public class SecretServerAuthTypeToStringConverter : EnumToLocalizedStringConverter<Common.Constants.SecretServerAuthType>
    {
    }
}
