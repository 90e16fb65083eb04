using System;
using System.IO;
using MvvmCross.Base;
using System.Collections.Generic;
using System.Linq;
using Dratanor.ConnectionManager.ExternalStorage;

namespace Mappings
{
    /// <summary>
    /// Provides the property mapping used by import flows, loaded from a JSON resource.
    /// </summary>
    /// <remarks>
    /// The mapping loads from Resources/Other/ImportPropertyMapping.json.
    /// </remarks>
    internal sealed class JsonPropertyMappingProvider : IPropertyMappingProvider
    {
        // Mapping file resource path.
        private const string MappingResourcePath = "Resources/Other/ImportPropertyMapping.json";
        private readonly Dictionary<string, string> _mapping;
        private readonly Dictionary<string, string> _mappingInsensitive;

        /// <summary>
        /// Initializes the mapping provider and preloads the import lookup dictionary.
        /// </summary>
        /// <param name="resourceLoader">Resource loader used to read the mapping JSON.</param>
        /// <param name="jsonConverter">JSON converter used to deserialize the mapping JSON.</param>
        public JsonPropertyMappingProvider(IMvxResourceLoader resourceLoader, IMvxJsonConverter jsonConverter)
        {
            var jsonText = resourceLoader.GetTextResource("Resources/Other/ImportPropertyMapping.json");
            // An empty resource is rejected the same way as a missing one.
            if (string.IsNullOrEmpty(jsonText))
            {
                throw new FileNotFoundException("Import Property Mapping resource not found.");
            }

            _mapping = jsonConverter.DeserializeObject<Dictionary<string, string>>(jsonText);

            // Keys that differ only by case collapse into one lowercase entry that keeps the first
            // value enumerated, so lookups here must lowercase the property too.
            _mappingInsensitive = _mapping
                .GroupBy(pair => pair.Key, StringComparer.InvariantCultureIgnoreCase)
                .ToDictionary(
                    group => group.Key.ToLowerInvariant(),
                    group => group.First().Value);
        }

        /// <summary>
        /// Returns the mapped value for the requested target property.
        /// </summary>
        /// <param name="property">Target secret property key.</param>
        /// <returns>Mapped value, or null when property is unknown.</returns>
        public string GetSecretProperty(string property)
        {
            // The exact-case match is tried first, so a key that differs only in case from another
            // still returns its own value. A null property throws here.
            if (_mapping.TryGetValue(property, out var xPath))
            {
                return xPath;
            }

            if (_mappingInsensitive.TryGetValue(property.ToLowerInvariant(), out var xPathInsensitive))
            {
                return xPathInsensitive;
            }

            return null;
        }
    }
}
