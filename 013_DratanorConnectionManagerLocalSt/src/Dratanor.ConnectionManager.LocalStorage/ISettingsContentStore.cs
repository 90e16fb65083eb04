/*
 * Contract for asynchronously loading and saving SettingsContent, with the file path passed on
 * each call.
 */
using System.Threading.Tasks;
using Dratanor.ConnectionManager.LocalStorage.Models;

namespace LocalStorageServices
{
    internal interface ISettingsContentStore
    {
        Task<SettingsContent> LoadSettingsContent(string fileName);
        Task SaveSettingsContent(SettingsContent settingsContent, string fileName);
    }
}
