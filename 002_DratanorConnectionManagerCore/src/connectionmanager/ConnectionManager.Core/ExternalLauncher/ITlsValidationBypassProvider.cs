/*
 * Loads and unloads a store of bypassed TLS errors, which are checked and remembered per URI,
 * certificate thumbprint and X509 chain status array.
 */
using System.Security.Cryptography.X509Certificates;

namespace Dratanor.ConnectionManager.Core.ExternalLauncher
{
	public interface ITlsValidationBypassProvider
	{
		void Load();
		void Unload();
		bool AreErrorsBypassed(System.Uri uri, string thumbprint, X509ChainStatus[] errors);
		void RememberBypassedErrors(System.Uri uri, string thumbprint, X509ChainStatus[] errors);
	}
}
