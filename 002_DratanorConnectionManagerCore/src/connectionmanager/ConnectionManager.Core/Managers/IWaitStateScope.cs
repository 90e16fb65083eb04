/*
 * A wait-state scope exposes a string id and tells whether it is waiting.
 */
namespace Dratanor.ConnectionManager.Core.Managers
{
	public interface IWaitStateScope
	{
		string Id { get; }
		bool IsInWaitState { get; }
	}
}
