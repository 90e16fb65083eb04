/*
 * Loads, unloads, reads and writes public key fingerprints as string key-value pairs.
 */
namespace Dratanor.ConnectionManager.Core.Managers
{
	public interface IPublicKeyFingerprintStorageManager
	{
		void Load();

		void Unload();

		string Get(string key);

		void Set(string key, string value);
	}
}
