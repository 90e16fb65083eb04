/*
 * Abstract base for local secrets: subclasses supply the secret type, IsLocal always returns true,
 * and ProxySiteId may be null.
 */
using Dratanor.ConnectionManager.Common.Constants;

namespace Dratanor.ConnectionManager.Common.Models;

public abstract class LocalSecret : Secret
{
    protected LocalSecret(SecretType secretType)
        : base(secretType)
    { }

    public int? ProxySiteId { get; set; }

    public override bool IsLocal()
    {
        return true;
    }
}
