/*
 * Loads a byte table once from an embedded resource and returns interned strings read from it by
 * offset.
 */
namespace Protection
{
	internal class StringTable
	{
	    internal static readonly byte[] Data;
	    static StringTable()
	    {
	        if (Data==null)
	        {
	            // The resource name is stored Base64-encoded and converted to UTF-8 text before
	            // the lookup.
	            System.String resourceName = "RGVsaW5lYS5Db25uZWN0aW9uTWFuYWdlci5Db3JlJA==";
	            System.Byte[] nameBytes = System.Convert.FromBase64String(resourceName);
	            resourceName = System.Text.Encoding.UTF8.GetString(nameBytes, 0, nameBytes.Length);
	            System.IO.Stream resourceStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
	            Data = ResourceDecoder.Decode(97L,resourceStream);
	        }
	    }
		public StringTable()
		{
			
		}
		internal static string GetString(int offset)
		{
			System.Int32 length = 0;
			// The high bits of the first byte select the prefix size: 0 gives 1 byte (0–127), 10
			// gives 2 bytes, and 11 gives 4 bytes. For example, 0x81 0x00 gives 256.
			if ((Data[offset] & 0x80) == 0)
			{
				length = Data[offset];
				offset++;
			}
			else if ((Data[offset] & 0x40) == 0)
			{
				length = (Data[offset] & ~0x80) << 8;
				length |= Data[offset + 1];
				offset += 2;
			}
			else
			{
				length = (Data[offset] & ~0xc0) << 24;
				length |= Data[offset + 1] << 16;
				length |= Data[offset + 2] << 8;
				length |= Data[offset + 3];
				offset += 4;
			}
			if (length < 1)
			{
				return string.Empty;
			}
			// The length counts bytes read as UTF-16, so 6 bytes give 3 characters.
			System.String value = System.Text.Encoding.Unicode.GetString(Data,offset,length);
			return string.Intern(value);
		}
	}
}
