// Stand-in for MvvmCross (Localization, JsonLocalization, ResourceLoader and Json plugins): text providers and
// language binders, the JSON dictionary text provider and its builder, the resource loader and JSON converter
// contracts, as the project calls them. Texts are kept by namespace, type and name.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using MvvmCross.Base;
using MvvmCross.Localization;

namespace MvvmCross.Base
{
    public interface IMvxResourceLoader
    {
        bool ResourceExists(string resourcePath);
        string GetTextResource(string resourcePath);
    }

    public interface IMvxJsonConverter
    {
        T DeserializeObject<T>(string inputText);
    }
}

namespace MvvmCross.Plugin.Json
{
    public class MvxNewtonsoftJsonConverter : IMvxJsonConverter
    {
        public T DeserializeObject<T>(string inputText)
        {
            return JsonConvert.DeserializeObject<T>(inputText);
        }
    }
}

namespace MvvmCross.Localization
{
    public interface IMvxTextProvider
    {
        string GetText(string namespaceKey, string typeKey, string name);
        bool TryGetText(out string textValue, string namespaceKey, string typeKey, string name);
    }

    public interface IMvxLanguageBinder
    {
        string GetText(string entryKey);
        string GetText(string entryKey, params object[] args);
    }

    /// <summary>Answers the texts of one namespace and type from the IMvxTextProvider registered in Mvx.IoCProvider.</summary>
    public class MvxLanguageBinder : IMvxLanguageBinder
    {
        private readonly string _namespaceName;
        private readonly string _typeName;

        public MvxLanguageBinder(string namespaceName = null, string typeName = null)
        {
            _namespaceName = namespaceName;
            _typeName = typeName;
        }

        public string GetText(string entryKey)
        {
            return Mvx.IoCProvider.Resolve<IMvxTextProvider>().GetText(_namespaceName, _typeName, entryKey);
        }

        public string GetText(string entryKey, params object[] args)
        {
            return string.Format(GetText(entryKey), args);
        }
    }
}

namespace MvvmCross.Plugin.JsonLocalization
{
    public interface IMvxTextProviderBuilder
    {
        IMvxTextProvider TextProvider { get; }
        void LoadResources(string whichLocalization);
    }

    /// <summary>
    /// Loads, for each entry of ResourceFiles (type key to file name), the file of the chosen localization
    /// through the JSON dictionary text provider, under the general namespace key.
    /// </summary>
    public abstract class MvxTextProviderBuilder : IMvxTextProviderBuilder
    {
        private readonly string _generalNamespaceKey;
        private readonly string _rootFolderForResources;
        private readonly MvxJsonDictionaryTextProvider _textProvider;

        protected MvxTextProviderBuilder(string generalNamespaceKey, string rootFolderForResources, MvxJsonDictionaryTextProvider provider)
        {
            _generalNamespaceKey = generalNamespaceKey;
            _rootFolderForResources = rootFolderForResources;
            _textProvider = provider;
        }

        public IMvxTextProvider TextProvider => _textProvider;

        protected abstract IDictionary<string, string> ResourceFiles { get; }

        public void LoadResources(string whichLocalization)
        {
            foreach (var file in ResourceFiles)
                _textProvider.LoadJsonFromResource(_generalNamespaceKey, file.Key, GetResourceFilePath(whichLocalization, file.Value));
        }

        protected virtual string GetResourceFilePath(string whichLocalizationFolder, string whichFile)
        {
            return string.IsNullOrEmpty(whichLocalizationFolder)
                ? $"{_rootFolderForResources}/{whichFile}.json"
                : $"{_rootFolderForResources}/{whichLocalizationFolder}/{whichFile}.json";
        }
    }

    /// <summary>
    /// Text provider filled from JSON objects of name to text. A missing text throws, or with maskErrors answers its name.
    /// </summary>
    public class MvxJsonDictionaryTextProvider : IMvxTextProvider
    {
        private readonly Dictionary<string, string> _texts = new Dictionary<string, string>();
        private readonly bool _maskErrors;

        public MvxJsonDictionaryTextProvider(bool maskErrors = true)
        {
            _maskErrors = maskErrors;
        }

        public virtual void LoadJsonFromResource(string namespaceKey, string typeKey, string resourcePath)
        {
            var json = Mvx.IoCProvider.Resolve<IMvxResourceLoader>().GetTextResource(resourcePath);
            if (string.IsNullOrEmpty(json))
            {
                if (_maskErrors)
                    return;
                throw new ArgumentException($"Unable to find resource file {resourcePath}", nameof(resourcePath));
            }
            LoadJsonFromText(namespaceKey, typeKey, json);
        }

        public virtual void LoadJsonFromText(string namespaceKey, string typeKey, string rawJson)
        {
            var entries = JsonConvert.DeserializeObject<Dictionary<string, string>>(rawJson);
            foreach (var entry in entries)
                AddOrReplace(namespaceKey, typeKey, entry.Key, entry.Value);
        }

        protected void AddOrReplace(string namespaceKey, string typeKey, string name, string value)
        {
            lock (_texts)
                _texts[MakeKey(namespaceKey, typeKey, name)] = value;
        }

        public string GetText(string namespaceKey, string typeKey, string name)
        {
            if (TryGetText(out var text, namespaceKey, typeKey, name))
                return text;
            if (_maskErrors)
                return name;
            throw new KeyNotFoundException($"No text for {MakeKey(namespaceKey, typeKey, name)}");
        }

        public bool TryGetText(out string textValue, string namespaceKey, string typeKey, string name)
        {
            lock (_texts)
                return _texts.TryGetValue(MakeKey(namespaceKey, typeKey, name), out textValue);
        }

        private static string MakeKey(string namespaceKey, string typeKey, string name)
        {
            return $"{namespaceKey}|{typeKey}|{name}";
        }
    }
}
