using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Models;
using LocalStorageServices;

namespace Dratanor.ConnectionManager.LocalStorage.Providers
{
    /// <summary>
    /// Serves the user settings held by the settings service; the defaults until they are loaded.
    /// </summary>
    internal class UserSettingsProvider : IUserSettingsProvider
    {
        private readonly IUserSettingsService userSettingsService;
        private readonly IAppSettings appSettings;

        public UserSettingsProvider(IUserSettingsService userSettingsService, IAppSettings appSettings)
        {
            this.userSettingsService = userSettingsService;
            this.appSettings = appSettings;
        }

        public UserSettings UserSettings => userSettingsService.IsLoaded ? userSettingsService.GetSettings() : appSettings.DefaultUserSettings;

        public UserSettings DefaultUserSettings => appSettings.DefaultUserSettings;

        public async Task SaveUserSettings(UserSettings settings)
        {
            userSettingsService.ApplySettings(settings);
            await userSettingsService.SaveAsync().ConfigureAwait(false);
        }
    }
}
