/*
 * Base for storages typed by their settings class: the untyped Open casts the settings with as and
 * passes the result to the typed abstract Open.
 */
using Dratanor.ConnectionManager.ExternalStorage.Models;

namespace Dratanor.ConnectionManager.ExternalStorage
{
	internal abstract class ExternalStorageBase<TRequest> : IExternalStorage<TRequest> where TRequest : StorageSettings
	{
		public abstract void Dispose();
		public abstract void Open(TRequest request);
		public void Open(StorageSettings request)
		{
			Open(request as TRequest);
		}

        public abstract System.Threading.Tasks.Task<IExternalStorageContent> ReadAllContent();
    }
}
