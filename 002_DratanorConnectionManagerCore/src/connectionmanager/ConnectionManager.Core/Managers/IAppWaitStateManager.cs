/*
 * Switches the app into and out of a wait state, either returning a new IWaitStateScope or acting
 * on one passed in, and restores app state for a scope.
 */
using System.Threading.Tasks;

namespace Dratanor.ConnectionManager.Core.Managers
{
	public interface IAppWaitStateManager
	{
		Task<IWaitStateScope> ActivateAppWaitState();

		Task<IWaitStateScope> DeactivateAppWaitState();

		Task ActivateAppWaitState(IWaitStateScope scope);

		Task DeactivateAppWaitState(IWaitStateScope scope);

		Task RestoreAppState(IWaitStateScope scope);
	}
}
