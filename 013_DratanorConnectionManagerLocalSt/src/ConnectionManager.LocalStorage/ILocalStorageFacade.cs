/*
 * Declares an asynchronous front over local storage that loads settings and data from an app data
 * folder. It creates, opens and closes encrypted and unencrypted data files, switches between the
 * two, and exposes the current DataFormatType.
 */
using System.Security;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dratanor.ConnectionManager.LocalStorage
{
    public interface ILocalStorageFacade
    {
        DataFormatType DataFormatType { get; }

        bool IsLocalStorageLoaded { get; }

        /// <summary>
        /// Unlike IsLocalStorageLoaded, this flag has a setter, so callers can change it.
        /// </summary>
        bool AreSettingsLoaded { get; set; }

        Task<bool> LoadUserSettings(string appDataFolder, bool upgrade = false);
        Task<DataFormatType> Load(string appDataFolder);

        /// <summary>
        /// Encrypted variants take the password as a SecureString.
        /// </summary>
        Task LoadEncrypted(string appDataFolder, SecureString password);

        Task SwitchToEncrypted(SecureString password, string localRepositoryName);

        Task SwitchToUnencrypted();

        Task CreateEncrypted(string appDataFolder, SecureString password, string localRepositoryName);

        Task CreateUnencrypted(string appDataFolder);

        Task CreateSettingsFile(string appDataFolder);

        Task CloseDataFile();

        void ChangeDataFolder(string appDataFolder);
    }
}
