/*
 * Specializes the shared enum-to-string converter base for SecretType values.
 */
using Dratanor.ConnectionManager.Common.Constants;

namespace Dratanor.ConnectionManager.Wpf.Converters
{
    public class SecretTypeToStringConverter : EnumToLocalizedStringConverter<SecretType>
    {
    }
}
