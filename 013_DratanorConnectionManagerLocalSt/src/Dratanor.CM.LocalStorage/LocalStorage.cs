using Dratanor.ConnectionManager.LocalStorage;
using Dratanor.ConnectionManager.LocalStorage.Models;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;


namespace LocalStorageServices
{
	internal partial class LocalStorageService : ILocalStorage
	{
		#region public methods


		/// <summary>
		/// Saves the current content to the local storage. A backup of the local storage is made first
		/// when automatic backups are enabled in the settings and the caller does not skip it.
		/// </summary>
		public async Task SaveAsync(bool skipAutoBackup = false)
		{
			await lockSemaphore.WaitAsync().ConfigureAwait(false);
			try
			{
				var updatedContent = BuildContent();

				if (skipAutoBackup == false && appSettings.SettingsAutoBackup)
				{
					// Runs before Save, so the backup is taken before the new content is written.
					BackupLocalStorage();
				}
				contentStore.Save(updatedContent);
			}
			catch (Exception ex)
			{
				logger.LogError(ex, StringResources.ReadString(6704));
				// Rethrown after logging so callers still see the failure; the finally block
				// releases the semaphore either way.
				throw;
			}
			finally
			{
				lockSemaphore.Release();
			}
		}


		#endregion
	}
}
