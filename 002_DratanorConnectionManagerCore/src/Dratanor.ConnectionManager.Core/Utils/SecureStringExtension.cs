/*
 * Converts a string into a SecureString by appending each character in order; a null input returns
 * null instead of an empty SecureString.
 */
using System.Security;

namespace Dratanor.ConnectionManager.Core.Utils
{
    public static class SecureStringExtension
    {
        public static SecureString ToSecureString(this string plainString)
        {
            if (plainString == null)
                return null;

            var ss = new SecureString();
            foreach (char c in plainString.ToCharArray())
            {
                ss.AppendChar(c);
            }
            // MakeReadOnly is not called, so the returned SecureString stays writable, and
            // disposing it is left to the caller.
            return ss;
        }
    }
}
