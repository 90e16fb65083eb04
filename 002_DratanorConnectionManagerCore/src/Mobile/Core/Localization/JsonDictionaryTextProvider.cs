/*
 * Extends the MvvmCross JSON text provider to read files where each key maps to an array of
 * strings, joined into one text per key. Paths containing "/test/" are rewritten to a "Resources."
 * resource name. Those files are loaded so that each key is stored as its own text, and the UI
 * then shows keys instead of translations. Missing or empty resources are skipped silently.
 */
using System.Collections.Generic;
using System.Text;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Localization;
using MvvmCross.Plugin.JsonLocalization;
using Newtonsoft.Json;

namespace Dratanor.ConnectionManager.Core.Localization
{
    public class JsonDictionaryTextProvider : MvxJsonDictionaryTextProvider
    {
        private const string TEST_CODING = "/test/";
        private IMvxResourceLoader _resourceLoader;

        public JsonDictionaryTextProvider(bool maskErrors = true) : base(maskErrors)
        {
        }

        /// <summary>
        /// Resolved from the MvvmCross IoC container on first use, so the loader must be registered
        /// before any resource is loaded.
        /// </summary>
        protected IMvxResourceLoader ResourceLoader => _resourceLoader ?? (_resourceLoader = Mvx.IoCProvider.Resolve<IMvxResourceLoader>());

        public override void LoadJsonFromResource(string namespaceKey, string typeKey, string resourcePath)
        {
            var resourceName = ResolveResourcePath(resourcePath);
            var loader = ResourceLoader;
            var hasFile = loader.ResourceExists(resourceName);
            if (!hasFile) return;

            var content = loader.GetTextResource(resourceName);
            if (string.IsNullOrEmpty(content)) return;

            SetText(namespaceKey, typeKey, content, resourcePath.Contains(TEST_CODING));
        }

        public override void LoadJsonFromText(string namespaceKey, string typeKey, string rawJson)
        {
            SetText(namespaceKey, typeKey, rawJson);
        }

        private void SetText(string namespaceKey, string typeKey, string jsonText, bool textAsKey = false)
        {
            var sourceDictionary = JsonConvert.DeserializeObject<Dictionary<string, string[]>>(jsonText);

            foreach (var pair in sourceDictionary)
            {
                var id = pair.Key;
                var name = textAsKey ? id : ArrayToString(pair.Value);

                // A key repeated across loads replaces the earlier text.
                AddOrReplace(namespaceKey, typeKey, id, name);
            }
        }

        private string ArrayToString(string[] arr)
        {
            // A one-element array is returned as is. Longer arrays become one line per element,
            // each ending in a newline, and an empty array yields an empty string.
            if (arr.Length == 1) return arr[0];
            StringBuilder sb = new StringBuilder();
            foreach (var a in arr)
            {
                sb.AppendLine(a);
            }
            return sb.ToString();
        }

        private string ResolveResourcePath(string rawPath)
        {
            if (!rawPath.Contains(TEST_CODING)) return rawPath;

            // For example, "Text/test/Main.json" becomes "TextResources.Main.json".
            return rawPath.Replace(TEST_CODING, "Resources.");
        }
    }
}
