/*
 * Carries the values a new session is built from: a secret of type TSecret, a session id and a
 * secret group, which derived request types fix to a concrete secret type.
 */
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Models.Groups;

namespace Dratanor.ConnectionManager.Core.ViewModels.Sessions
{
    /// <summary>
    /// Container class to use when parms are needed for creation
    /// of a VM.
    /// </summary>
    public class CreateSessionRequest<TSecret>
        where TSecret : Secret
    {
        public CreateSessionRequest(
            TSecret secret,
            string sessionId,
            SecretGroup secretGroup)
        {
            // Stored as given, without null checks; private setters keep them fixed after
            // construction.
            Secret = secret;
            SessionId = sessionId;
            Group = secretGroup;
        }

        public TSecret Secret
        {
            get; private set;
        }

        public string SessionId
        {
            get; private set;
        }

        public SecretGroup Group
        {
            get; private set;
        }
    }
}
