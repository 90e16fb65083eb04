/*
 * Supplies the JSON serializer settings and the rewrite for version 2.0 and older data that the
 * storage class inherits from JsonSettingsBase. PlainSettings handles the envelope without type
 * names. ContentSettings writes and reads $type on every object, writes enums as names and writes
 * dates in ISO format. The attribute ignores its argument.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace LocalStorageServices;

internal class AssemblyInfoAttribute : Attribute
{
    public AssemblyInfoAttribute(string str)
    {
    }
}

internal class JsonSettingsBase {
    private const string ProductName = "Dratanor";
    private const string OldProductName = "Zendedex";

    protected static readonly JsonSerializerSettings PlainSettings = new()
    {
        TypeNameHandling = TypeNameHandling.None
    };

    protected static readonly JsonSerializerSettings ContentSettings = new()
    {
        Converters = new List<JsonConverter> { new StringEnumConverter() },
        DateFormatHandling = DateFormatHandling.IsoDateFormat,
        TypeNameHandling = TypeNameHandling.All
    };

    /// <summary>
    /// The walk covers nested objects and objects directly inside arrays. When a property's name
    /// matches resource entry 1, every occurrence of entry 12 in its value's text is replaced by
    /// entry 29, and the result is stored back as a string.
    /// </summary>
    protected void ReplaceValuesRecursive(JObject json)
    {
        foreach (var prop in json.Properties())
        {
            if (prop.Name == StringResources.ReadString(1))
            {
                json[StringResources.ReadString(1)] = prop.Value.ToString().Replace(StringResources.ReadString(12), StringResources.ReadString(29));
            }
            else if (prop.Value is JObject child)
            {
                ReplaceValuesRecursive(child);
            }
            else if (prop.Value is JArray arr)
            {
                foreach (var item in arr)
                {
                    if (item is JObject itemObject)
                    {
                        ReplaceValuesRecursive(itemObject);
                    }
                }
            }
        }
    }
}
