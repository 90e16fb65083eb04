using Dratanor.ConnectionManager.Common.Models;

namespace Dratanor.ConnectionManager.Core.ViewModels.Sessions
{
    /// <summary>
    /// Container class to use when parms are needed for creation
    /// of an SSH session (VM).
    /// </summary>
    public class CreateSshSessionRequest :
        CreateSessionRequest<SshSecret>
    {
        /// <summary>
        /// Creates a <see cref="CreateSshSessionRequest"/>.
        /// </summary>
        /// <param name="secret">SSH secret</param>
        public CreateSshSessionRequest(SshSecret secret, string sessionId, Common.Models.Groups.SecretGroup group)
            : base(secret, sessionId, group)
        {
        }
    }
}
