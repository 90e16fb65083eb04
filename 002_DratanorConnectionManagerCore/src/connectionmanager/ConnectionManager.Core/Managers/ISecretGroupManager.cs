/*
 * Opens a named SSH group from several secrets, adds and removes sessions, and closes a group.
 * Removal needs only the session id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Models;

namespace Dratanor.ConnectionManager.Core.Managers
{
	public interface ISecretGroupManager
	{
		Task OpenSshGroup(IEnumerable<Secret> secrets, string name);

		Task AddSessionToGroup(string groupId, string sessionId);

		Task RemoveSessionFromGroup(string sessionId);

		Task CloseGroup(string groupId);
	}
}
