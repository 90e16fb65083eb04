/*
 * Marks a secret as the web kind by passing SecretType.Web to the base.
 */
using Dratanor.ConnectionManager.Common.Constants;

namespace Dratanor.ConnectionManager.Common.Models
{
    public class WebSecret : Secret
    {
        public WebSecret() : base(SecretType.Web)
        {
        }
    }
}
