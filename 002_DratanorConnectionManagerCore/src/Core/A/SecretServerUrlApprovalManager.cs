/*
 * Keeps a per-origin record of whether the user approved a server URL, stored as encrypted JSON in
 * the app data folder. Load reads and decrypts that file into a concurrent dictionary only when
 * none is cached, falls back to an empty one on any failure, and then overlays admin-policy
 * entries. ProcessSecretServerUrlApproval calls Load, reduces the URL to scheme and server, and
 * either answers from the dictionary or asks the user through a confirmation dialog and saves in
 * the background. Saves run one at a time under a semaphore, and Unload drops the cache so the
 * next call reloads from disk.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Interfaces.Security;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using MvvmCross.Navigation;
using Newtonsoft.Json;
using ProtectedStrings = A.c864de68df4cd3df2fa0aff28d28d2616;
using Microsoft.Extensions.Logging;

namespace A
{
    internal class SecretServerUrlApprovalManager(
            IAppSettings appSettings,
            IEncryptionAlgorythm encryptionAlgorithm,
            IMvxNavigationService navigationService,
            ILogger<SecretServerUrlApprovalManager> logger
        ) : ISecretServerUrlApprovalManager
    {
        /// <summary>
        /// Null until Load runs and again after Unload, and Load's null check is what triggers a
        /// reload. Keys are scheme-and-server strings; values are true for approved and false for
        /// rejected.
        /// </summary>
        private ConcurrentDictionary<string, bool> approvedUrls = null!;

        /// <summary>
        /// Lets only one SaveAsync write at a time, so overlapping background saves do not write
        /// the file concurrently.
        /// </summary>
        private readonly SemaphoreSlim saveLock = new SemaphoreSlim(1, 1);

        private string StorageFilePath {
            get {
                return Path.Combine(appSettings.AppDataFolder, appSettings.ApprovedSsUrlStorageFileName);
            }
        }

        public void Load()
        {
            if (approvedUrls is null)
            {
                try
                {
                    if (!File.Exists(StorageFilePath))
                    {
                        // Only the folder is created, so a later save can write the file; reading
                        // a missing file still throws, and the catch turns that into an empty
                        // dictionary.
                        DirectoryInfo? child = Directory.CreateDirectory(appSettings.AppDataFolder);
                    }

                    string decryptedText = encryptionAlgorithm.Decrypt(File.ReadAllText(StorageFilePath));
                    approvedUrls = Newtonsoft.Json.JsonConvert.DeserializeObject<ConcurrentDictionary<string, bool>>(decryptedText)!;
                }
                catch
                {
                    approvedUrls = new();
                }

                // Covers decrypted text "null", for which the deserializer returns null without
                // throwing.
                if (approvedUrls is null)
                {
                    approvedUrls = new();
                }

                // Runs after every fresh load, so policy entries replace stored ones for the same
                // key: a stored false with a policy true becomes true in memory.
                MergeAdminTrustedUrls();
            }
        }

        private void MergeAdminTrustedUrls()
        {
            string? policyJson = appSettings.GetAdminConfigValue(GeneralConfigKey.DefaultTrustedSsServerUrls);
            if (string.IsNullOrWhiteSpace(policyJson))
            {
                return;
            }

            try
            {
                // The policy value must be a JSON object mapping origin strings to booleans; a
                // parse failure is only logged and leaves the loaded entries as they were.
                Dictionary<string, bool>? trustedEntries = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, bool>>(policyJson);
                if (trustedEntries is null)
                {
                    return;
                }

                foreach (KeyValuePair<string, bool> entry in trustedEntries)
                {
                    approvedUrls[entry.Key] = entry.Value;
                }
            }
            catch (Exception ex)
            {
                LoggerExtensions.LogWarning(logger, ProtectedStrings.c2307e5884d02ae647a8821099679054b(7863), new object[]
                {
                    ex.Message
                });
            }
        }

        private Task SaveInBackground()
        {
            // Runs the save on the thread pool; the caller does not await it.
            return Task.Run(new Func<Task>(SaveAsync));
        }

        public async Task<bool> ProcessSecretServerUrlApproval(string url)
        {
            Load();

            if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url, UriKind.Absolute, out Uri? uri))
            {
                throw new ArgumentException(ProtectedStrings.c2307e5884d02ae647a8821099679054b(18621) + url);
            }

            string key = uri.GetComponents(UriComponents.SchemeAndServer, UriFormat.Unescaped);

            if (approvedUrls.TryGetValue(key, out bool alreadyApproved))
            {
                LoggerExtensions.LogDebug(logger, ProtectedStrings.c2307e5884d02ae647a8821099679054b(18676), new object[]
                {
                    key
                });
                // A stored rejection shows the user a notification before false is returned.
                if (!alreadyApproved)
                {
                    NotificationResponse response = await navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(new NotificationRequest(ProtectedStrings.c2307e5884d02ae647a8821099679054b(18773), url, null, null, ProtectedStrings.c2307e5884d02ae647a8821099679054b(8659)), null, default(CancellationToken)).ConfigureAwait(false);
                }

                return alreadyApproved;
            }
            else
            {
                NotificationResponse res = await navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(new ConfirmationRequest(ProtectedStrings.c2307e5884d02ae647a8821099679054b(18834), key, null, null), null, default(CancellationToken));
                // The dialog result is stored for the origin either way, so later calls for the
                // same origin take the branch above instead of asking again.
                approvedUrls[key] = (bool)res;
                Task task = SaveInBackground();
                LoggerExtensions.LogDebug(logger, ProtectedStrings.c2307e5884d02ae647a8821099679054b(18907), new object[]
                {
                    key
                });

                return (bool)res;
            }
        }

        public void Unload()
        {
            // The next Load re-reads the file and reapplies the policy.
            approvedUrls = null!;
        }

        private async Task SaveAsync()
        {
            await saveLock.WaitAsync().ConfigureAwait(false);
            try
            {
                try
                {
                    // Serializes the whole in-memory dictionary, policy-merged entries included;
                    // write errors are swallowed, so the in-memory state stays current even if the
                    // file does not.
                    string encryptedText = encryptionAlgorithm.Encrypt(JsonConvert.SerializeObject(approvedUrls));
                    File.WriteAllText(StorageFilePath, encryptedText);
                }
                catch
                {
                }
            }
            finally
            {
                saveLock.Release();
            }
        }
    }
}
