/*
 * Service that holds the current UserSettings in memory and loads, saves or resets them
 * asynchronously. IsLoaded exposes the load state, and ClearSettings drops the held settings.
 */
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Models;

namespace LocalStorageServices
{
    internal interface IUserSettingsService
    {
        void ApplySettings(UserSettings userSettings);
        Task LoadAsync();
        Task SaveAsync();
        Task ResetAsync();
        bool IsLoaded { get; }
        UserSettings GetSettings();
        void ClearSettings();
    }
}
