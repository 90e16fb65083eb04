using Dratanor.ConnectionManager.Common.Models;

namespace Dratanor.ConnectionManager.Core.ViewModels.Sessions
{
    /// <summary>
    /// Container class to use when parms are needed for creation
    /// of an RDP session (VM).
    /// </summary>
    public class CreateRdpSessionRequest :
        CreateSessionRequest<RdpSecret>
    {
        /// <summary>
        /// Creates a <see cref="CreateRdpSessionRequest"/>.
        /// </summary>
        /// <param name="secret">RDP secret</param>
        public CreateRdpSessionRequest(RdpSecret secret, string sessionId, Common.Models.Groups.SecretGroup group)
            : base(secret, sessionId, group)
        {
        }
    }
}
