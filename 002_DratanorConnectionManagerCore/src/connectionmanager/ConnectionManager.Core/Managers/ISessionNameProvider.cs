/*
 * Builds session names from an RDP secret, an SSH secret or an ISecretSession, using three
 * overloads.
 */
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.SecretServer;

namespace Dratanor.ConnectionManager.Core.Managers
{
	public interface ISessionNameProvider
	{
		string CreateSessionName(RdpSecret rdpSecret);

		string CreateSessionName(SshSecret rdpSecret);

        string CreateSessionName(ISecretSession session);
    }
}
