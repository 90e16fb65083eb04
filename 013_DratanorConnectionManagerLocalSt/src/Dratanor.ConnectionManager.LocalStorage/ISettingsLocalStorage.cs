/*
 * Settings persistence that keeps its file path in the FileName property, so FileName must be set
 * before SaveSettings or LoadSettings runs.
 */
using System.Threading.Tasks;
using Dratanor.ConnectionManager.LocalStorage.Models;

namespace LocalStorageServices
{
    internal interface ISettingsLocalStorage
    {
        bool AreSettingsStoredInLocalStorage { get; set; }
        string FileName { get; set; }
        Task SaveSettings(SettingsContent settingsContent);
        Task<SettingsContent> LoadSettings();
    }
}
