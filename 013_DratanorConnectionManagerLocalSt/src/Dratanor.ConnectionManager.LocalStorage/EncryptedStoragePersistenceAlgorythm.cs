/*
 * Reads and writes the encrypted settings file, which is a four-character plain-text magic prefix
 * followed by the encrypted text of a JSON envelope. The envelope's Content field holds the
 * type-tagged JSON of a Content object. Save serializes with ContentSettings, wraps the result in
 * an envelope marked version 3.3, encrypts it through IEncryptStringAlgorithm and writes the
 * prefix plus the ciphertext. Load checks the prefix, and a file with the older prefix is first
 * decrypted by the older path, saved again in the current format and read again. The decrypted
 * bytes go to GetContentFromBytes, which parses them through char arrays, applies fixes by version
 * and then zeroes the arrays.
 */
using System;
using System.IO;
using System.Linq;
using System.Security;
using Dratanor.ConnectionManager.LocalStorage.Exceptions;
using Dratanor.ConnectionManager.LocalStorage.Models;
using Dratanor.ConnectionManager.LocalStorage.Utils;
using LocalStorageServices;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Dratanor.ConnectionManager.LocalStorage;

internal class EncryptedStoragePersistenceAlgorythm : JsonSettingsBase, IEncryptedContentFile
{
    /// <summary>
    /// MagicString is written before the ciphertext on every Save, and OldMagicString marks files
    /// that must go through UpdateStorageEncryption before they can be read.
    /// </summary>
    private const string MagicString = "CMES";
    private const string OldMagicString = "CMEF";

    private readonly IEncryptStringAlgorithm encryptAlgorythm;
    private readonly ILogger<EncryptedStoragePersistenceAlgorythm> log;

    public EncryptedStoragePersistenceAlgorythm(IEncryptStringAlgorithm encryptAlgorythm, ILogger<EncryptedStoragePersistenceAlgorythm> log)
    {
        this.encryptAlgorythm = encryptAlgorythm;
        this.log = log;
    }

    public bool CheckFileMagicNumber(string fileName)
    {
        try
        {
            // Only the first four characters are read, so a valid prefix does not prove that the
            // rest decrypts; any read error counts as a mismatch and returns false.
            var magic = FileHelper.ReadTextBlock(fileName, MagicString.Length);
            var ok = magic == MagicString || magic == OldMagicString;
            log.LogDebug("CheckFileMagicNumber: file={FileName}, magic='{Magic}', result={Result}", fileName, magic, ok);
            return ok;
        }
        catch (Exception ex)
        {
            log.LogDebug(ex, "CheckFileMagicNumber: failed to read magic number from file={FileName}", fileName);
        }
        return false;
    }

    public Content Load(string fileName, SecureString password)
    {
        log.LogDebug("Load: starting, file={FileName}", fileName);

        if (string.IsNullOrEmpty(fileName))
        {
            throw new ArgumentException(nameof(fileName));
        }

        if (password.Length == 0)
        {
            throw new ArgumentException(nameof(password));
        }

        var content = FileHelper.ReadAllText(fileName);
        log.LogDebug("Load: file read successfully, length={Length}", content.Length);

        // A file shorter than four characters makes Substring throw ArgumentOutOfRangeException
        // before the magic check runs.
        var magicExtracted = content.Substring(0, MagicString.Length);
        log.LogDebug("Load: magic='{Magic}'", magicExtracted);

        if (magicExtracted != MagicString && magicExtracted != OldMagicString)
        {
            log.LogError("Load: invalid magic number '{Magic}', expected '{Expected}' or '{OldExpected}'", magicExtracted, MagicString, OldMagicString);
            throw new InvalidStorageFileOrPasswordException();
        }

        if (magicExtracted == OldMagicString)
        {
            log.LogDebug("Load: old magic detected, upgrading encryption");
            // The upgrade rewrites the file in place with MagicString, so the file must be read
            // again; otherwise the old ciphertext held in content would be handed to the current
            // decryption.
            UpdateStorageEncryption(fileName, password);
            content = FileHelper.ReadAllText(fileName);
        }

        // After the upgrade above, the text always starts with MagicString, so removing four
        // characters leaves only the ciphertext.
        var encryptedContent = content.Substring(MagicString.Length);
        log.LogDebug("Load: decrypting content, encrypted text length={Length}", encryptedContent.Length);

        // GetContentFromBytes zeroes this array, so it must not be used after that call.
        var jsonBytes = encryptAlgorythm.DecryptWithPasswordToBytes(encryptedContent, password);
        log.LogDebug("Load: decrypted successfully, json bytes length={Length}", jsonBytes.Length);

        var result = GetContentFromBytes(jsonBytes);
        log.LogDebug("Load: content deserialized successfully, version={Version}", result.Version);

        return result;
    }

    public void Save(Content content, string fileName, SecureString password)
    {
        log.LogDebug("Save: starting, file={FileName}", fileName);

        if (content == null)
        {
            throw new ArgumentNullException(nameof(content));
        }

        if (string.IsNullOrEmpty(fileName))
        {
            throw new ArgumentException(nameof(fileName));
        }

        if (password.Length == 0)
        {
            throw new ArgumentException(nameof(password));
        }

        log.LogDebug("Save: serializing inner content with TypeNameHandling.All");
        // Type names are written for every object so that Load can rebuild the concrete types
        // through the same settings.
        var innerJson = JsonConvert.SerializeObject(content, ContentSettings);
        log.LogDebug("Save: inner content serialized, length={Length}", innerJson.Length);

        // The envelope uses default settings and always records version 3.3, a version that
        // GetContentFromBytes passes through without any fix.
        var outerJson = JsonConvert.SerializeObject(new EncryptedContent { Version = "3.3", Content = innerJson });
        log.LogDebug("Save: outer envelope serialized, length={Length}, version={Version}", outerJson.Length, "3.3");

        var dataStr = encryptAlgorythm.EncryptWithPassword(outerJson, password);
        log.LogDebug("Save: encryption complete, encrypted length={Length}", dataStr.Length);

        // The prefix is stored as plain text, which lets CheckFileMagicNumber test a file without
        // the password.
        FileHelper.WriteAllText(fileName, MagicString + dataStr);
        log.LogDebug("Save: file written successfully to {FileName}", fileName);
    }

    private void UpdateStorageEncryption(string fileName, SecureString password)
    {
        var content = FileHelper.ReadAllText(fileName);
        // The file is expected to start with OldMagicString, which has the same length as
        // MagicString.
        content = content.Substring(OldMagicString.Length);
        // The older path returns a string, so GetContentFromText parses it instead of the
        // byte-clearing path.
        var plainText = encryptAlgorythm.DecryptWithPasswordFeeble(content, password);
        var resContent = GetContentFromText(plainText);
        // Save overwrites the same file with the current prefix and version 3.3, so later loads
        // take the normal path.
        Save(resContent, fileName, password);
    }

    /// <summary>
    /// Reads only the outer envelope fields (Version, Content) from JSON bytes without loading
    /// the inner Content string into a .NET String. Arrays are cleared in the finally block.
    /// </summary>
    private Content GetContentFromBytes(byte[] jsonBytes)
    {
        char[]? content = null;
        char[]? version = null;
        try
        {
            // Both values are pulled straight from the UTF-8 bytes as char arrays, and a missing
            // Content is reported the same way as a wrong password.
            version = JsonCharArrayParser.ExtractStringProperty(jsonBytes, "Version");
            content = JsonCharArrayParser.ExtractStringProperty(jsonBytes, "Content");
            if (content is null)
            {
                throw new InvalidStorageFileOrPasswordException();
            }

            var versionStr = version != null ? new string(version) : "";

            JObject json;
            using (var reader = new CharArrayTextReader(content))
            using (var jsonReader = new JsonTextReader(reader))
            {
                json = JObject.Load(jsonReader);
            }

            // Versions up to 2.0, such as 1.5 or 2.0, get ReplaceValuesRecursive, and exactly 3.1
            // gets its type names patched; 3.3 and any other version pass unchanged.
            if (new Version(versionStr) <= new Version("2.0"))
            {
                ReplaceValuesRecursive(json);
            }
            else if (versionStr == "3.1")
            {
                PatchTypeNames(json);
            }

            // ContentSettings lets the $type tags select the concrete types, and the envelope
            // version then replaces any Version read from the inner JSON.
            var result = json.ToObject<Content>(JsonSerializer.Create(ContentSettings))!;
            result.Version = versionStr;
            return result;
        }
        finally
        {
            // The clearing runs even when parsing fails, and it zeroes the caller's jsonBytes
            // array as well.
            if (content != null) Array.Clear(content, 0, content.Length);
            if (version != null) Array.Clear(version, 0, version.Length);
            Array.Clear(jsonBytes, 0, jsonBytes.Length);
        }
    }

    private void PatchTypeNames(JObject json)
    {
        // The loop runs over a copied list because its body assigns into the same object.
        foreach (var prop in json.Properties().ToList())
        {
            if (prop.Name == "$type" && prop.Value.Type == JTokenType.String)
            {
                var v = prop.Value.Value<string>()!;
                // For example, "Ns.Item, System.Private.CoreLib" becomes "Ns.Item".
                if (v.Contains(", System.Private.CoreLib"))
                {
                    json["$type"] = v.Replace(", System.Private.CoreLib", "");
                }
            }
            else if (prop.Value is JObject child)
            {
                PatchTypeNames(child);
            }
            else if (prop.Value is JArray arr)
            {
                // Only objects that sit directly inside an array are visited, and arrays nested in
                // arrays are left as they are.
                foreach (var item in arr.OfType<JObject>())
                {
                    PatchTypeNames(item);
                }
            }
        }
    }

    private Content GetContentFromText(string jsonText)
    {
        // PlainSettings reads the envelope without type names, since only the inner string carries
        // them.
        var beforeParse = JsonConvert.DeserializeObject<EncryptedContent>(jsonText, PlainSettings)!;

        var afterParse = beforeParse.Content;
        if (new Version(beforeParse.Version) <= new Version("2.0"))
        {
            var json = JObject.Parse(beforeParse.Content);
            ReplaceValuesRecursive(json);
            afterParse = json.ToString();
        }
        else if (beforeParse.Version == "3.1")
        {
            // Unlike PatchTypeNames, this removes the suffix anywhere in the text, not only from
            // $type values.
            afterParse = afterParse.Replace(", System.Private.CoreLib", "");
        }

        var result = JsonConvert.DeserializeObject<Content>(afterParse, ContentSettings)!;
        result.Version = beforeParse.Version;

        return result;
    }
}
