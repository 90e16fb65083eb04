using AutoMapper;

namespace Dratanor.ConnectionManager.SecureStrings.AutoMapper
{
    /// <summary>
    /// AutoMapper type converter for SecStr to string
    /// Usage: CreateMap&lt;SecStr, string&gt;().ConvertUsing&lt;SecStrToStringConverter&gt;()
    /// </summary>
    public class SecStrToStringConverter : ITypeConverter<SecStr?, string?>
    {
        /// <summary>
        /// A null source maps to null, not to an empty SecStr, so nullability survives mapping in
        /// both directions.
        /// </summary>
        public string? Convert(SecStr? source, string? destination, ResolutionContext context)
        {
            if (source == null)
            {
                return null;
            }

            // Decrypts into a managed string that is never cleared, and throws
            // ObjectDisposedException if the source was disposed.
            return source.GetPlainText();
        }
    }

    /// <summary>
    /// AutoMapper type converter for string to SecStr
    /// Usage: CreateMap&lt;string, SecStr&gt;().ConvertUsing&lt;StringToSecStrConverter&gt;()
    /// </summary>
    public class StringToSecStrConverter : ITypeConverter<string?, SecStr?>
    {
        public SecStr? Convert(string? source, SecStr? destination, ResolutionContext context)
        {
            if (source == null)
            {
                return null;
            }

            return new SecStr(source);
        }
    }
}
