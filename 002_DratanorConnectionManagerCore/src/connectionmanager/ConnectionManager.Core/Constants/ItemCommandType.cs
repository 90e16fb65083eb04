/*
 * Lists the three item commands, copy, cut and delete, valued zero to two.
 */
namespace Dratanor.ConnectionManager.Core.Constants
{
	public enum ItemCommandType
	{
		Copy = 0,
		Cut = 1,
		Delete = 2
	}
}
