/*
 * Triggers creation of an RDP or an SSH secret, synchronously and without arguments.
 */
namespace Dratanor.ConnectionManager.Core.Managers
{
	public interface ISecretCommonOperationsManager
	{
		void CreateRdpSecret();
		void CreateSshSecret();
	}
}
