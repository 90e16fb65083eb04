/*
 * Supplies one-time repository setup data read at launch: repository definitions from a
 * repository.dat file in the shared data folder, a base64-encoded JSON repository from the tenant
 * setting, and a flag that turns off the local vault. CheckNewRepositoryFile only reads the file
 * and DeleteNewRepositoryFile removes it, so a caller that wants the file used once calls them in
 * that order. GetRepositoryToCreate records the guid of each repository it returns in a per-user,
 * comma-separated setting, and returns null once that guid is listed, so later calls do not hand
 * out the same tenant repository again. Failures are logged and become null rather than being
 * thrown.
 */
namespace Dratanor.ConnectionManager.Core.Managers
{
    using Dratanor.ConnectionManager.Common.Constants;
    using Dratanor.ConnectionManager.Common.Interfaces;
    using Dratanor.ConnectionManager.Common.Models;
    using Dratanor.ConnectionManager.Common.Utils;
    using Microsoft.Extensions.Logging;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.IO;
    using System.Linq;
    using System.Text;

    internal sealed class OneTimeLaunchOptionsManager : IOneTimeLaunchOptionsManager
    {
        private readonly ILogger<OneTimeLaunchOptionsManager> logger;
        /// <summary>
        /// Full path of repository.dat inside AppSharedDataFolder. It is fixed at construction and
        /// used by both the read method and the delete method.
        /// </summary>
        private readonly string dataJsonPath;

        private readonly IAppSettings appSettings;
        private readonly IFileAccessManager fileAccessManager;

        private const string repositoryFileName = "repository.dat";
        private const string upgradesFolder = "Upgrades";
        private const string resourcesFolder = "Resources";
        private const string oldUpgradesFolder = $"Upgrades";

        public OneTimeLaunchOptionsManager(IAppSettings appSettings, ILoggerFactory loggerFactory, IFileAccessManager fileAccessManager)
        {
            this.appSettings = appSettings;
            this.fileAccessManager = fileAccessManager;
            logger = loggerFactory.CreateLogger<OneTimeLaunchOptionsManager>();
            dataJsonPath = Path.Combine(appSettings.AppSharedDataFolder, repositoryFileName);
        }

        /// <summary>
        /// Reads the repository file and returns it as an array: a JSON object gives a one-element
        /// array, and a JSON array is mapped element by element. Returns null when the file is
        /// absent, holds JSON null, holds another token such as a bare string, or cannot be read or
        /// parsed; in the last case the exception is logged.
        /// </summary>
        public SecretServerRepository[] CheckNewRepositoryFile()
        {
            try
            {
                if (File.Exists(dataJsonPath))
                {
                    var jsonData = File.ReadAllText(dataJsonPath);
                    // Untyped deserialization yields a JToken such as JObject, JArray or JValue,
                    // so the type checks below decide the shape.
                    var repositoryData = JsonConvert.DeserializeObject(jsonData);
                    if (repositoryData == null)
                    {
                        return null;
                    }

                    // check for deserializing to single object
                    if (repositoryData is SecretServerRepository repository)
                    {
                        var repositoryList = new SecretServerRepository[] { repository };
                        return repositoryList;
                    }

                    if (repositoryData is JObject repositoryObject)
                    {
                        var repositoryList = new SecretServerRepository[] { repositoryObject.ToObject<SecretServerRepository>() };
                        return repositoryList;
                    }

                    // check for deserializing to array
                    if (repositoryData is JArray repositoryArray)
                    {
                        var repositoryList = repositoryArray.ToObject<SecretServerRepository[]>();
                        return repositoryList;
                    }

                    return null;
                }
            }
            catch (Exception ex)
            {
                logger.LogError("{msg}", ex);
            }

            return null;
        }

        /// <summary>
        /// Returns the repository encoded in the DataTenant setting the first time its guid is
        /// seen, and null otherwise.
        /// </summary>
        public SecretServerRepository GetRepositoryToCreate()
        {
            try
            {
                var tenantData = appSettings.GetConfigValue(GeneralConfigKey.DataTenant, false, false);
                if (string.IsNullOrWhiteSpace(tenantData))
                {
                    return null;
                }
                // The setting holds base64 text whose UTF-8 bytes are the repository JSON;
                // malformed base64 or JSON throws, which is logged and returns null.
                var repositoryData = JsonConvert.DeserializeObject<SecretServerRepository>(
                    Encoding.UTF8.GetString(Convert.FromBase64String(tenantData)));
                if (repositoryData == null)
                {
                    return null;
                }

                if (repositoryData is SecretServerRepository repository)
                {
                    // RepositoryGuidsToRemove lists guids already handed out, joined by commas. A
                    // null value from config means nothing is returned, and a guid already present
                    // in the text also skips the return.
                    var guidToRemove = appSettings.GetConfigValue(GeneralConfigKey.RepositoryGuidsToRemove, false, true);
                    if (guidToRemove != null && !guidToRemove.Contains(repository.Guid))
                    {
                        if (guidToRemove.IsNullOrEmpty())
                        {
                            guidToRemove = repository.Guid;
                        }
                        else
                        {
                            // Example: the stored value "g1" and the repository guid "g2" become
                            // "g1,g2".
                            guidToRemove = guidToRemove + "," + repository.Guid;
                        }

                        var isUpdatedUserGeneratedKeyStatus = appSettings.SetConfigPerUserValue(GeneralConfigKey.RepositoryGuidsToRemove, guidToRemove);

                        return repositoryData;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError("{msg}", ex);
            }

            return null;
        }

        /// <summary>
        /// True when DisableLocalVaultFeature is "1" or "on" in any letter case, so "ON" disables
        /// the vault while "yes", "true" or a missing value do not; the ?. operator keeps a null
        /// setting from throwing.
        /// </summary>
        public bool CheckDisableLocalVault()
        {
            return (appSettings.GetConfigValue(GeneralConfigKey.DisableLocalVaultFeature) == "1") ||
                   (appSettings.GetConfigValue(GeneralConfigKey.DisableLocalVaultFeature)?.ToLowerInvariant() == "on");
        }

        /// <summary>
        /// Removes the file read by CheckNewRepositoryFile, so later checks return null. A missing
        /// file is a no-op, and delete errors are logged, not thrown.
        /// </summary>
        public void DeleteNewRepositoryFile()
        {
            try
            {
                if (File.Exists(dataJsonPath))
                {
                    File.Delete(dataJsonPath);
                }
            }
            catch (Exception ex)
            {
                logger.LogError("{msg}", ex);
            }
        }
    }
}
