/*
 * Loads and saves settings content using one of two backends, chosen by
 * AreSettingsStoredInLocalStorage: the local storage user settings or a file-based content store
 * keyed by FileName. Both methods read the flag at call time, so changing it between calls
 * switches backends. A local storage load builds the content from the stored or default user
 * settings plus the OS type.
 */
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.LocalStorage.Models;
using AutoMapper;

namespace LocalStorageServices;

internal sealed class SettingsRepository : ISettingsLocalStorage {

  private readonly Dratanor.ConnectionManager.LocalStorage.ILocalStorage localStorage;
  private readonly IMapper mapper;
  private readonly ISettingsContentStore settingsContentStore;
  private readonly IAppSettings appSettings;

  private string fileName;
  private bool areSettingsStoredInLocalStorage;

  public SettingsRepository(Dratanor.ConnectionManager.LocalStorage.ILocalStorage localStorage
              ,IMapper mapper
              ,ISettingsContentStore settingsContentStore
              ,IAppSettings appSettings) {
    this.localStorage = localStorage;
    this.mapper = mapper;
    this.settingsContentStore = settingsContentStore;
    this.appSettings = appSettings;
  }

  public string FileName { get => fileName; set => fileName = value; }
  public bool AreSettingsStoredInLocalStorage { get => areSettingsStoredInLocalStorage; set => areSettingsStoredInLocalStorage = value; }

  public async Task<SettingsContent> LoadSettings() {
    if (AreSettingsStoredInLocalStorage) {
      // When local storage holds no user settings, the application's default user settings are
      // returned instead.
      UserSettings userSettings = localStorage.GetUserSettings()
                    ?? appSettings.DefaultUserSettings;

      return new SettingsContent {
        OsType = GetOsType(),
        Version = StringResources.ReadString(2595),
        UserSettings = userSettings
      };
    }

    // Used only when the flag is false, with whatever FileName the caller last set.
    return await settingsContentStore.LoadSettingsContent(FileName).ConfigureAwait(false);
  }

  public async Task SaveSettings(SettingsContent content) {

    if (AreSettingsStoredInLocalStorage) {
      // The content is mapped to UserSettings and then saved, so the update is persisted before
      // returning.
      UserSettings UserSettings = mapper.Map<UserSettings>(content);
      localStorage.UpdateUserSettings(UserSettings);
      localStorage.Save();
      return;
    }
    
    await settingsContentStore.SaveSettingsContent(content, FileName);
  }

  /// <summary>
  /// Any app not flagged as Mac is reported as Windows.
  /// </summary>
  private OsType GetOsType()
    => appSettings.IsMacApp
      ? OsType.Mac
      : OsType.Windows;
}
