/*
 * Loads, migrates, holds and saves the user's settings, keeping one in-memory copy between a load
 * and a clear. LoadAsync reads stored content through the storage service and patches it in place
 * with ApplyMigrations. If anything changed, it starts a background save before marking the
 * manager loaded. Callers read and replace settings only through mapped copies. Every save stamps
 * the content with the running OS type and the current content version.
 */
using AutoMapper;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.LocalStorage.Models;
using System;
using System.Threading.Tasks;

namespace LocalStorageServices
{
    internal class SettingsManager : IUserSettingsService
    {
        private readonly ISettingsLocalStorage storageInfo;
        private readonly IMapper mapper;
        private readonly IAppSettings appSettings;
        /// <summary>
        /// Holds the current settings; null until LoadAsync or ResetAsync assigns it, and null
        /// again after ClearSettings.
        /// </summary>
        private UserSettings userSettings;

        public SettingsManager(
            ISettingsLocalStorage storageInfo,
            IMapper mapper,
            IAppSettings appSettings)
        {
            this.storageInfo = storageInfo;
            this.mapper = mapper;
            this.appSettings = appSettings;
        }

        /// <summary>
        /// Set by LoadAsync and ResetAsync and cleared by ClearSettings; LoadAsync refuses to run
        /// while it is true.
        /// </summary>
        public bool IsLoaded
        {
            get;
            private set;
        }

        /// <summary>
        /// Mac when the app runs as the Mac build, otherwise Windows. SaveAsync writes it out, and
        /// ApplyMigrations compares it with the stored value.
        /// </summary>
        private OsType CurrentOsType
        {
            get
            {
                if (appSettings.IsMacApp)
                {
                    return OsType.Mac;
                }

                return OsType.Windows;
            }
        }

        #region Public methods

        public async Task LoadAsync()
        {
            // A second load without ClearSettings in between throws, so settings already in memory
            // are never silently replaced.
            if (IsLoaded)
            {
                throw new InvalidOperationException();
            }

            var content = await storageInfo.LoadSettings().ConfigureAwait(false);

            ApplyMigrations(content, out var needToSave);

            // ApplyMigrations has already patched or replaced content.UserSettings, so the
            // migrated result is what gets kept.
            userSettings = content.UserSettings;

            if (needToSave)
            {
                // userSettings is assigned above before the background save is queued, so that
                // save writes the migrated values.
                ScheduleSave();
            }

            IsLoaded = true;
        }

        public void ScheduleSave()
        {
            // Fire-and-forget: the caller gets no task, so it cannot wait for the write or see its
            // failure.
            _ = Task.Run(SaveInBackgroundAsync);
        }

        public async Task SaveAsync()
        {
            // Stamping the running OS and current version means the next load compares against
            // what was actually written.
            var content = new SettingsContent
                              {
                                  OsType = CurrentOsType,
                                  Version = Storages.ContentVersion,
                                  UserSettings = this.userSettings
                              };

            await this.storageInfo.SaveSettings(content);
        }

        public void ApplySettings(UserSettings settings)
        {
            // Keeps a mapped copy, so later edits to the caller's object do not change the stored
            // settings until applied again.
            this.userSettings = this.mapper.Map<UserSettings, UserSettings>(settings);
        }

        public UserSettings GetSettings()
        {
            // Hands out a mapped copy, so callers cannot change internal state without calling
            // ApplySettings.
            return this.mapper.Map<UserSettings, UserSettings>(this.userSettings);
        }

        public async Task ResetAsync()
        {
            // Uses the defaults object itself, not a copy. This also marks the manager loaded
            // without a prior load, and it does not throw if already loaded.
            this.userSettings = this.appSettings.DefaultUserSettings;
            await SaveAsync();
            IsLoaded = true;
        }

        public void ClearSettings()
        {
            // Clearing is allowed only after a load or reset; afterwards LoadAsync may run again.
            if (!IsLoaded)
            {
                throw new InvalidOperationException();
            }

            IsLoaded = false;
            userSettings = null;
        }

        #endregion

        #region Support methods

        private void ApplyMigrations(SettingsContent content, out bool needToSave)
        {
            needToSave = false;

            // Content written at the old version always triggers a save, even when the font needs
            // no change.
            if (content.Version == Storages.NoSshKeyHandlingContentVersion)
            {
                var sshTerminal = content.UserSettings.SshSettings;

                // Only this exact font name is replaced; any other font is left as it is.
                if (sshTerminal.Font == ".AppleSystemUIFontMonospaced-Regular")
                {
                    sshTerminal.Font = "Lucida Console";
                }

                needToSave = true;
            }

            // An OS mismatch throws away all stored settings for defaults, including the font fix
            // just made above.
            if (content.OsType != CurrentOsType)
            {
                content.UserSettings = this.appSettings.DefaultUserSettings;
                needToSave = true;
            }
            else
                if (content.UserSettings.TabNamingSettings == null)
            {
                // Reached only when the OS matches, so stored settings missing tab naming get just
                // that section from the defaults.
                content.UserSettings.TabNamingSettings = this.appSettings.DefaultUserSettings.TabNamingSettings;
                needToSave = true;
            } 
        }

        private async Task SaveInBackgroundAsync()
        {
            await SaveAsync().ConfigureAwait(false);
        }

        #endregion
    }
}
