/*
 * Keeps a map from public key fingerprints to public keys. The map is loaded lazily from a JSON
 * file in the app data folder, then overlaid with entries from the admin setting
 * AdminFingerprintData, whose values win on equal keys. Get and Set each call Load first, so the
 * map is built on first use and kept until Unload drops it; the next call after that reads the
 * file and the admin data again. Set writes the whole map back to the file, including any admin
 * entries merged into it.
 */
namespace Dratanor.ConnectionManager.Core.Managers
{
    using Dratanor.ConnectionManager.Common.Constants;
    using Dratanor.ConnectionManager.Common.Interfaces;
    using Newtonsoft.Json;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;

    internal class PublicKeyFingerprintStorageManager : IPublicKeyFingerprintStorageManager
    {
        /// <summary>
        /// Key: Fingerprint
        /// Value: Public Key
        /// </summary>
        private ConcurrentDictionary<string, string> fingerprints;

        public PublicKeyFingerprintStorageManager(IAppSettings appSettings)
        {
            this.appSettings = appSettings;
        }

        private readonly IAppSettings appSettings;
        /// <summary>
        /// Static, so file writes from every instance are serialized; Load and Get do not take this
        /// lock.
        /// </summary>
        private static readonly object lockObject = new object();

        /// <summary>
        /// Recomputed on each access from the current settings.
        /// </summary>
        private string filePath => Path.Combine(appSettings.AppDataFolder, appSettings.PublicKeyFingerprintStorageFileName);

        public string Get(string key)
        {
            Load();
            string value = null;
            // A missing key gives null; ConcurrentDictionary throws ArgumentNullException for a
            // null key.
            if (fingerprints.TryGetValue(key, out value))
            {
                return value;
            }
            return null;
        }

        public void Set(string key, string value)
        {
            Load();
            fingerprints[key] = value;
            // Persist swallows write failures, so the new value stays in memory even when the file
            // is not updated.
            Persist();
        }

        private void Persist()
        {
            lock (lockObject)
            {
                try
                {
                    var text = JsonConvert.SerializeObject(fingerprints);
                    File.WriteAllText(filePath, text);
                }
                catch { }  // ignore exceptions -- if it fails there's no need to halt the operation
            }
        }

        public void Load()
        {
            // Only the first call after construction or after Unload does any work.
            if (fingerprints == null)
            {
                try
                {
                    // A missing file still reaches ReadAllText, which throws; the catch then
                    // starts an empty map, so creating the folder here only prepares for the first
                    // Persist.
                    if (!File.Exists(filePath))
                    {
                        Directory.CreateDirectory(appSettings.AppDataFolder);
                    }

                    var text = File.ReadAllText(filePath);
                    fingerprints = JsonConvert.DeserializeObject<ConcurrentDictionary<string, string>>(text);
                }
                catch
                {
                    fingerprints = new ConcurrentDictionary<string, string>();
                }
                // Deserializing empty text or a JSON null gives null, which is replaced here with
                // an empty map.
                if (fingerprints == null)
                {
                    fingerprints = new ConcurrentDictionary<string, string>();
                }

                LoadFingerprintsFromAdminSettings();
            }
        }

        private void LoadFingerprintsFromAdminSettings()
        {
            var fingerprintData = appSettings.GetAdminConfigValue(GeneralConfigKey.AdminFingerprintData);
            if (string.IsNullOrWhiteSpace(fingerprintData))
            {
                return;
            }

            try
            {
                // Malformed admin JSON throws before the loop runs, so in that case no admin
                // entries are applied.
                var data = JsonConvert.DeserializeObject<Dictionary<string, string>>(fingerprintData);
                if (data == null)
                {
                    return;
                }

                foreach (var kv in data)
                {
                    fingerprints[kv.Key] = kv.Value;
                }
            }
            catch { }
        }

        public void Unload()
        {
            fingerprints = null;
        }
    }
}
