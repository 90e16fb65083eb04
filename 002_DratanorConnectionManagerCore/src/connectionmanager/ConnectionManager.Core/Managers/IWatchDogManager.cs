/*
 * Starts and stops a watchdog. Stop can also end the watchdog process, which it does not do by
 * default.
 */
using System.Threading.Tasks;

namespace Dratanor.ConnectionManager.Core.Managers
{
	public interface IWatchDogManager
	{
		Task Start();

		Task Stop(bool stopWatchDogProcess = false);
	}
}
