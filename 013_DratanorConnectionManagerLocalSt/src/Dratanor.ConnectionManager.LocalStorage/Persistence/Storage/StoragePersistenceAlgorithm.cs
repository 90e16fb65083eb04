/*
 * Stores settings content in a file as encrypted JSON. Saving serializes to indented JSON,
 * encrypts the text through the injected algorithm and overwrites the file, while loading reverses
 * those steps. Both directions share one static set of serializer options, so enum and date
 * formats match on the way back.
 */
using Newtonsoft.Json;
using Dratanor.ConnectionManager.Common.Interfaces.Security;
using Dratanor.ConnectionManager.LocalStorage.Models;

namespace LocalStorageServices
{
	/// <summary>
	/// A class that handles serialization and deserialization of the settings
	/// to and from encrypted JSON, to and from the filesystem
	/// </summary>
	internal class EncryptedSettingsFile : ISettingsContentStore
	{
		/// <summary>
		/// Turns plaintext JSON into stored text and back, so Encrypt and Decrypt must be inverses.
		/// </summary>
		private readonly IEncryptionAlgorythm _encryption;

		public EncryptedSettingsFile(IEncryptionAlgorythm encryption)
		{
			_encryption = encryption;
		}


        /// <summary>
        /// Enums are written as names, dates as ISO strings, null members are omitted, and no type
        /// names are written.
        /// </summary>
        private static readonly JsonSerializerSettings _jsonSettngs =
            new JsonSerializerSettings()
            {
                Converters = [new Newtonsoft.Json.Converters.StringEnumConverter()],
                DateFormatHandling = DateFormatHandling.IsoDateFormat,
                TypeNameHandling = TypeNameHandling.None,
                NullValueHandling = NullValueHandling.Ignore
            };

        public async Task<SettingsContent?> LoadSettingsContent(string path)
		{
            if (string.IsNullOrEmpty(path))
                throw new ArgumentException("The provided local storage file path is null or empty.");
            // FileMode.Open throws if the file does not exist, so callers must handle a missing
            // settings file.
            using var fileStream = new FileStream(path, FileMode.Open);
			using var streamReader = new StreamReader(fileStream);
			var decryptedJson = await streamReader.ReadToEndAsync().ConfigureAwait(false);
			// The decrypted text reuses the variable that held the raw file content.
			decryptedJson = _encryption.Decrypt(decryptedJson);
			return JsonConvert.DeserializeObject<SettingsContent?>(decryptedJson, _jsonSettngs);
		}

		public async Task SaveSettingsContent(SettingsContent? content, string path)
		{
			if (content == null)
				throw new ArgumentNullException(nameof(content));
			if (string.IsNullOrEmpty(path))
				throw new ArgumentException("The provided local storage file path is null or empty.");
			string json= JsonConvert.SerializeObject(content, Formatting.Indented,_jsonSettngs);
			json = _encryption.Encrypt(json);
			using FileStream stream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write);
			// OpenOrCreate keeps old bytes, so truncating stops a shorter payload leaving stale
			// ciphertext at the end.
			stream.SetLength(0);
			using StreamWriter streamWriter = new StreamWriter(stream);
			await streamWriter.WriteAsync(json).ConfigureAwait(false);
        }
	}
}
