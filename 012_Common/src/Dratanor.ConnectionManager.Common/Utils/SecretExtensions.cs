using AutoMapper;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Models;
using System;

namespace Dratanor.ConnectionManager.Common.Utils;

/// <summary>
/// Provides extension methods for the Secret class.
/// </summary>
public static class SecretExtensions
{
    /// <summary>
    /// Determines whether the recent secret is a secret server secret.
    /// </summary>
    /// <param name="secret">The recent secret.</param>
    /// <returns><c>true</c> if the recent secret is a secret server secret; otherwise, <c>false</c>.</returns>
    public static bool IsSecretServerSecret(this RecentSecret secret)
    {
        return IsSecretServerSecret(secret.RecentSecretType);
    }

    /// <summary>
    /// Determines whether the specified secret type is a Secret Server secret.
    /// </summary>
    /// <param name="secretType">The secret type.</param>
    /// <returns><c>true</c> if the secret type is SecretServer; otherwise, <c>false</c>.</returns>
    public static bool IsSecretServerSecret(SecretType secretType)
    {
        return secretType == SecretType.SecretServer;
    }

    /// <summary>
    /// Clones the given secret object.
    /// </summary>
    /// <param name="secret">The secret object to be cloned.</param>
    /// <param name="mapper">The AutoMapper instance used for mapping.</param>
    /// <returns>A cloned secret object.</returns>
    /// <exception cref="InvalidOperationException">Thrown when the secret object type is not supported.</exception>
    public static Secret CloneSecret(this Secret secret, IMapper mapper)
    {
        Secret cloningSecret = null;

        // Dispatch uses the Type tag, not the runtime class, so each tag must match the class its
        // case casts to.
        switch (secret.Type)
        {
            case SecretType.Rdp:
                // Same-type mapping needs an RdpSecret to RdpSecret map in the mapper
                // configuration. The same holds for the Ssh and SecretServer cases.
                cloningSecret = mapper.Map<RdpSecret, RdpSecret>(secret as RdpSecret);
                break;

            case SecretType.Ssh:
                cloningSecret = mapper.Map<SshSecret, SshSecret>(secret as SshSecret);
                break;

            case SecretType.SecretServer:
                cloningSecret = mapper.Map<SecretServerSecret, SecretServerSecret>(secret as SecretServerSecret);
                break;

            default:
                // Any SecretType without a case here, including newly added ones, throws instead
                // of returning a partial clone.
                throw new InvalidOperationException();
        }

        return cloningSecret;
    }
}
