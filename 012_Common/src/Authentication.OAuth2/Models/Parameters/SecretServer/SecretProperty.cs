/*
 * Plain data holder for one field of a secret: its name, slug, plain text and secure values, and
 * flags marking it as multiline, password or list.
 */
using Dratanor.ConnectionManager.SecureStrings;

namespace Dratanor.ConnectionManager.SecretServer.Models
{
    public class SecretProperty
    {
        public SecretProperty()
        {

        }

        public string Name { get; set; }

        public string FieldSlugName { get; set; }

        public string Value { get; set; }

        public SecStr SecureValue { get; set; }

        public bool IsMultyline { get; set; }

        public bool IsPassword { get; set; }

        public bool IsList { get; set; }
    }
}
