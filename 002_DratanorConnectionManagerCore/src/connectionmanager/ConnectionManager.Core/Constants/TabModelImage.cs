/*
 * Lists six tab image kinds, valued from zero through five.
 */
namespace Dratanor.ConnectionManager.Core.Constants
{
	public enum TabModelImage
	{
		Recording = 0,
		Favorites = 1,
		ActiveSessions = 2,
		RecentConnections = 3,
		SharedSecrets = 4,
		Explorer = 5
	}
}
