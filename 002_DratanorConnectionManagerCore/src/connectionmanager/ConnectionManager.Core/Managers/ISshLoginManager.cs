/*
 * Performs an SSH login for an SSH secret through an IRebexSsh and an authentication-request event
 * handler. It returns a Rebex Ssh, and the manager is disposable.
 */
using System;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Proxy;
using Rebex.Net;

namespace Dratanor.ConnectionManager.Core.Managers
{
	public interface ISshLoginManager : IDisposable
	{
		Task<Ssh> SshLogin(SshSecret secret, EventHandler<SshAuthenticationRequestEventArgs> action, IRebexSsh ssh);
	}
}
