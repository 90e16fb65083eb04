/*
 * Binds AudioResources enum values through EnumToLocalizedStringConverter and adds no members of
 * its own.
 */
using Dratanor.ConnectionManager.Common.Constants;

namespace Dratanor.ConnectionManager.Wpf.Converters
{
    public class AudioResourcesToStringConverter : EnumToLocalizedStringConverter<AudioResources>
    {
    }
}
