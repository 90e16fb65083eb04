/*
 * Loads a JSON string dictionary from a bundled resource when constructed and resolves property
 * names against it. Lookups try an exact key first, then a lower-cased, case-insensitive key. A
 * missing or empty resource makes the constructor throw FileNotFoundException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using MvvmCross.Base;

namespace Dratanor.ConnectionManager.ExternalStorage
{
    internal sealed class PropertyMappingProvider : IPropertyMappingProvider
    {
        private const string ResourcePath = "Resources/Other/ImportPropertyMapping.json";

        private readonly Dictionary<string, string> mapping;
        private readonly Dictionary<string, string> caseInsensitiveMapping;

        public PropertyMappingProvider(IMvxResourceLoader resourceLoader, IMvxJsonConverter jsonSerializer)
        {
            string jsonText = resourceLoader.GetTextResource(ResourcePath);
            if (string.IsNullOrEmpty(jsonText))
                throw new FileNotFoundException(Resources.Strings.NoPropertyMappingFileError);

            mapping = jsonSerializer.DeserializeObject<Dictionary<string, string>>(jsonText);
            // Keys that differ only in case collapse into one entry keyed by their lower-case
            // form, with the value of the group's first entry. For example, "Host" and "HOST" both
            // become "host".
            caseInsensitiveMapping = mapping.GroupBy(m => m.Key, StringComparer.InvariantCultureIgnoreCase)
                    .ToDictionary(g => g.Key.ToLowerInvariant(), g => g.First().Value);
        }

        /// <inheritdoc />
        public string GetSecretProperty(string property)
        {
            // Returns null when neither lookup matches. A null property throws, both in
            // TryGetValue and in ToLowerInvariant.
            return mapping.TryGetValue(property, out var result)
                ? result
                : caseInsensitiveMapping.TryGetValue(property.ToLowerInvariant(), out var result2)
                    ? result2
                    : null;
        }
    }
}
