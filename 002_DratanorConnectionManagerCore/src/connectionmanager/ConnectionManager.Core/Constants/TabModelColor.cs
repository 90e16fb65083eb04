/*
 * Names four tab colors, one for context tabs and three for session kinds.
 */
namespace Dratanor.ConnectionManager.Core.Constants
{ 
	public enum TabModelColor
	{
		ContextTabColor = 0,
		RdpSessionTabColor = 1,
		SshSessionTabColor = 2,
		ExternalAppSessionTabColor = 3
	}
}
