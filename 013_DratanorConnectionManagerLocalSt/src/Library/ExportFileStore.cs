/*
 * Reads and writes an ExportContent object as a JSON file, and implements IExportContentStore by
 * forwarding its Load and Save methods to ReadExportAsync and WriteExportAsync. Both directions
 * share one static settings object. Under it, enums are written as names, dates use ISO format,
 * null members are left out, and type names are written only where they are needed to restore a
 * value's runtime type. On reading, a nested binder checks every embedded type name. Argument
 * errors take their messages from StringResources by offset.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace LocalStorageServices
{
    internal class ExportFileStore : IExportContentStore
    {
        /// <summary>
        /// Reading and writing share these settings so that a saved file round-trips through the
        /// same converter and binder; TypeNameHandling.Auto emits the "$type" entries that
        /// ExportContentBinder later checks.
        /// </summary>
        private static readonly JsonSerializerSettings serializerSettings = new JsonSerializerSettings()
        {
            Converters = new System.Collections.Generic.List<JsonConverter>
            {
                new StringEnumConverter()
            },
            DateFormatHandling = DateFormatHandling.IsoDateFormat,
            TypeNameHandling = TypeNameHandling.Auto,
            SerializationBinder = new ExportContentBinder(),
            NullValueHandling = NullValueHandling.Ignore
        };

        /// <summary>
        /// Restricts which types "$type" entries in a file may resolve to during deserialization.
        /// </summary>
        private sealed class ExportContentBinder : DefaultSerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                var type = base.BindToType(assemblyName, typeName);
                // The base binder resolves the name first; any resolved type whose assembly
                // differs from ExportContent's assembly makes this throw, which aborts the whole
                // read.
                if (type.Assembly != typeof(Dratanor.ConnectionManager.LocalStorage.Models.ExportContent).Assembly)
                {
                    throw new JsonSerializationException("Type not permitted in export content: " + typeName);
                }

                return type;
            }
        }

        public async System.Threading.Tasks.Task<Dratanor.ConnectionManager.LocalStorage.Models.ExportContent> ReadExportAsync(string path)
        {
            // Null and empty paths are rejected before any file access; a missing file is reported
            // by FileStream, since FileMode.Open requires an existing file.
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentException(StringResources.ReadString(3960));
            }

            using var fileStream =
                new FileStream(path, FileMode.Open);
            using var reader = new StreamReader(fileStream);
            // The whole file is read into one string and parsed in a single call.
            var json = await reader.ReadToEndAsync();
            return JsonConvert.DeserializeObject<Dratanor.ConnectionManager.LocalStorage.Models.ExportContent>(
                json, serializerSettings);
        }


        public async System.Threading.Tasks.Task WriteExportAsync(Dratanor.ConnectionManager.LocalStorage.Models.ExportContent content, string path)
        {
            // Content is checked before the path, so a call with both arguments invalid reports
            // the null content.
            if (content == null)
            {
                throw new ArgumentNullException(StringResources.ReadString(3999));
            }

            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentException(StringResources.ReadString(3960));
            }

            // The JSON is built before the file is opened, so a serialization failure leaves an
            // existing file untouched.
            var json = JsonConvert.SerializeObject(content,
                Formatting.Indented, serializerSettings);
            using var fileStream =
                new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write);
            using var writer = new StreamWriter(fileStream);
            // OpenOrCreate keeps an existing file's bytes, so the stream is truncated first;
            // otherwise a shorter export would leave the tail of the old one after the new JSON.
            fileStream.SetLength(0);
            // The writer is disposed before the stream when the method ends, which flushes the
            // buffered text into the file.
            await writer.WriteAsync(json);
        }

        /// <summary>
        /// These explicit interface implementations are reachable only through an
        /// IExportContentStore reference.
        /// </summary>
        System.Threading.Tasks.Task<Dratanor.ConnectionManager.LocalStorage.Models.ExportContent> IExportContentStore.LoadExportAsync(string path)
            => ReadExportAsync(path);

        System.Threading.Tasks.Task IExportContentStore.SaveExportAsync(Dratanor.ConnectionManager.LocalStorage.Models.ExportContent content, string path)
            => WriteExportAsync(content, path);
    }
}
