using DryIoc;

namespace Dratanor.ConnectionManager.SecretServer
{
    /// <summary>
    /// Adds the resolver scope and session key to the public session contract for internal use
    /// only.
    /// </summary>
    internal interface IInternalSecretSession : ISecretSession
    {
        IResolverContext Scope { get; set; }

        /// <summary>
        /// The SessionKey obtained from GetSymmetricKey call.
        /// </summary>
        byte[] SessionKey { get; set; }
    }
}
