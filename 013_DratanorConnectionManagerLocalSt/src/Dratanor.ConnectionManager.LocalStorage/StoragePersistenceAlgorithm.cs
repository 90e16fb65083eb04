/*
 * Reads and writes encrypted settings files. Load reads the file and decrypts it with the password
 * into a JSON envelope. It then parses the envelope with the inherited serializer settings and,
 * for envelope versions up to 2.0, rewrites values in the inner JSON before deserializing it into
 * Content. Save reverses the path: it wraps serialized content in an envelope tagged 3.3, encrypts
 * it and writes the file.
 */
using Dratanor.ConnectionManager.LocalStorage.Models;
using LocalStorageServices;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Security;

namespace Dratanor.ConnectionManager.LocalStorage
{
    internal class StoragePersistenceAlgorithm : JsonSettingsBase, IEncryptedContentStore
    {
        private readonly IEncryptStringAlgorithm encryptAlgorythm;
        private readonly ILogger<StoragePersistenceAlgorithm> log;

        public StoragePersistenceAlgorithm(
            IEncryptStringAlgorithm encryptAlgorythm,
            ILogger<StoragePersistenceAlgorithm> log
        )
        {
            this.encryptAlgorythm = encryptAlgorythm;
            this.log = log;
        }

        public Content Load(string fileName, SecureString password)
        {
            log.LogDebug("OldAlgorithm.Load: starting, file={FileName}", fileName);

            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException("fileName");
            }

            // A null or empty password is rejected before the file is read.
            if (password == null || password.Length == 0)
            {
                throw new ArgumentException("password");
            }

            string rawData = FileHelper.ReadAllText(fileName);
            log.LogDebug("OldAlgorithm.Load: file read, length={Length}", rawData.Length);

            // The whole file text is the ciphertext; decrypting it yields the envelope JSON, not
            // the content itself.
            string jsonData = encryptAlgorythm.DecryptWithPassword(rawData, password);
            log.LogDebug("OldAlgorithm.Load: decrypted, json length={Length}", jsonData.Length);

            // The envelope's Content is itself a JSON string, so it is deserialized a second time
            // below.
            var data = JsonConvert.DeserializeObject<EncryptedContent>(jsonData, PlainSettings);
            log.LogDebug("OldAlgorithm.Load: deserialized envelope, version={Version}", data.Version);

            var jsonStr = data.Content;
            // System.Version needs at least major.minor, so "1.5" is patched, while "3.3" and
            // "2.1" are not. A version like "2" would throw ArgumentException.
            if (new Version(data.Version) <= new Version("2.0"))
            {
                log.LogDebug("OldAlgorithm.Load: patching JSON for version <= 2.0");
                var json = JObject.Parse(data.Content);
                // ReplaceValuesRecursive from JsonSettingsBase rewrites the parsed tree in place
                // before the typed deserialization.
                ReplaceValuesRecursive(json);
                jsonStr = json.ToString();
            }

            var res = JsonConvert.DeserializeObject<Content>(jsonStr, ContentSettings);
            // The envelope's version overrides any version inside the inner JSON, so callers see
            // the version the file was written with.
            res.Version = data.Version;
            log.LogDebug("OldAlgorithm.Load: content deserialized successfully");

            return res;
        }

        public void Save(Content content, string fileName, SecureString password)
        {
            log.LogDebug("OldAlgorithm.Save: starting, file={FileName}", fileName);

            if (content == null)
            {
                throw new ArgumentNullException("content");
            }

            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException("fileName");
            }

            // The null-conditional makes the order safe: a null password yields null, which is not
            // 0, and then the null check throws.
            if (password?.Length == 0 || password == null)
            {
                throw new ArgumentException("password");
            }

            log.LogDebug("OldAlgorithm.Save: serializing content");
            // The version is fixed at "3.3", so files written here skip the 2.0 patch on the next
            // load. Both layers use default serializer settings, not PlainSettings or
            // ContentSettings.
            string json = JsonConvert.SerializeObject(new EncryptedContent
                                                      {
                                                          Version = "3.3",
                                                          Content = JsonConvert.SerializeObject(content)
                                                      });
            log.LogDebug("OldAlgorithm.Save: serialized, json length={Length}", json.Length);

            // The encrypted text replaces the file's previous contents in one write.
            string rawData = encryptAlgorythm.EncryptWithPassword(json, password);
            log.LogDebug("OldAlgorithm.Save: encrypted, length={Length}", rawData.Length);

            FileHelper.WriteAllText(fileName, rawData);
            log.LogDebug("OldAlgorithm.Save: file written successfully");
        }
    }
}
