/*
 * Loads a list of browser extension entries and caches it in a static field. The list comes from a
 * settings file when one exists, or else from an embedded JSON resource. FindExtensionById
 * searches the cached list, and CreateManifest builds an indented JSON native messaging host
 * manifest from it. The first call fixes the cache, so any settings file passed on a later call is
 * ignored.
 */
using Dratanor.ConnectionManager.WebPasswords.Common.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Dratanor.ConnectionManager.WebPasswords.Common
{
    public class ExtensionsHelper
    {
        private static List<ExtensionIdModel> models;

        public static ExtensionIdModel FindExtensionById(string settingsFile, string[] args)
        {
            // Matches by substring, so an argument that merely contains an id, such as a full
            // origin, still matches; returns null when nothing matches.
            return GetModels(settingsFile).FirstOrDefault(x => args.Any(y => y.Contains(x.Id)));
        }

        private static List<ExtensionIdModel> GetModels(string settingsFile = null)
        {
            if (models == null)
            {
                Stream resourceStream = null;

                // A missing or nonexistent path falls back to the embedded resource instead of
                // failing.
                if (settingsFile != null && File.Exists(settingsFile))
                    resourceStream = new FileStream(settingsFile, FileMode.Open, FileAccess.Read);
                else
                    resourceStream = System.Reflection.Assembly.GetExecutingAssembly()
                    .GetManifestResourceStream("Dratanor.ConnectionManager.WebPasswords.Common.extensions.json");

                using (var reader = new StreamReader(resourceStream))
                {
                    models = JsonConvert.DeserializeObject<List<ExtensionIdModel>>(reader.ReadToEnd());
                }
                resourceStream.Dispose();
            }
            return models;
        }

        public static string CreateManifest(BrowserTypesEnum browserTypes, string fullFilePath, string settingsFile)
        {
            var manifestFile = new ManifestFile
            {
                name = Consts.HostName,
                description = "Dratanor Connection Manager native messaging host",
                type = "stdio",
                path = fullFilePath
            };
            // Keeps entries whose browser bits all lie within browserTypes: Chrome|Edge (3) keeps
            // Chrome (1) and Edge (2) but not Firefox (4), and Unknown (0) entries always pass.
            var extensions = GetModels(settingsFile).Where(x => (x.BrowserType & browserTypes) == x.BrowserType).Select(x => x.Id).ToArray();
            // Only exactly Firefox gets allowed_extensions; any combination that includes Firefox
            // still gets chrome-extension origins.
            if (browserTypes != BrowserTypesEnum.Firefox)
            {
                manifestFile.allowed_origins = extensions.Select(x => $"chrome-extension://{x}/").ToArray();
            }
            else
            {
                manifestFile.allowed_extensions = extensions;
            }
            return JsonConvert.SerializeObject(manifestFile, Formatting.Indented);
        }

        private class ManifestFile
        {
            public string name { get; set; }
            public string description { get; set; }
            public string path { get; set; }
            public string type { get; set; }
            /// <summary>
            /// Whichever of the two arrays stays null is omitted from the JSON.
            /// </summary>
            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public string[] allowed_origins { get; set; }
            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public string[] allowed_extensions { get; set; }
        }
    }
}
