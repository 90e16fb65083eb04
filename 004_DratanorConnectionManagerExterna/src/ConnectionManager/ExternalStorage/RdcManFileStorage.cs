/*
 * Imports remote desktop connections from an RDG file as secret entities, along with a flat row
 * per connection for display. Open must run first: it checks the first requested path exists and
 * passes a StreamReader over it to the record reader's Load. The stream is closed as soon as Load
 * returns, so the reader has to take everything it needs during Load. ReadAllContent then drains
 * the reader through TryGetNext, maps each record to a Secret through AutoMapper, and sorts
 * records into valid and invalid by their running index.
 */
using AutoMapper;
using Dratanor.ConnectionManager.Common;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.ExternalStorage.Models;
using DryIoc;
using Mappings;
using Microsoft.Extensions.Logging;

namespace Dratanor.ConnectionManager.ExternalStorage
{
    internal sealed class RdcManFileStorage : ExternalStorageBase<RdcManFile>
    {
        private readonly ILogger<RdcManFileStorage> _log;
        private readonly IMapper _mapper;
        /// <summary>
        /// Stays null on the Mac build; GetValues reaches it only behind the same IsMacApp check.
        /// </summary>
        private IWinDecryptPassword _winDecryptPassword;
        private readonly IAppSettings _appSettings;
        private readonly IRecordReader<ConnectionSettings2> _parser;
        private StreamReader _sr;

        public RdcManFileStorage(IResolverContext scope, ILogger<RdcManFileStorage> log, IMapper mapper,
            IRecordReader<ConnectionSettings2> parser, IAppSettings appSettings)
        {
            _mapper = mapper;
            _parser = parser;
            _appSettings = appSettings;
            _log = log;
            // The password decryptor is resolved only off the Mac build, so the container is asked
            // for it only there.
            if (!appSettings.IsMacApp)
                _winDecryptPassword = scope.Resolve<IWinDecryptPassword>();
        }

        public override void Dispose()
        {
            _sr?.Dispose();
        }

        public override void Open(RdcManFile request)
        {
            // Only the first path is read; any further entries in Files are ignored.
            var fileName = request.Files[0];
            if (!File.Exists(fileName))
                throw new ArgumentException("File not found.");

            try
            {
                using (_sr = new StreamReader(fileName))
                    _parser.Load(_sr);
            }
            catch (Exception e)
            {
                // The original exception is logged here, but the caller receives only a generic
                // message without it as the inner exception.
                _log.LogError(e, "Could not read the given RDG file");
                throw new Exception("Could not read the given RDG file");
            }
        }

        public override Task<IExternalStorageContent> ReadAllContent()
        {
            // Keyed by record index and holding each failed record's WrongValues; handed out as
            // InvalidRows.
            var result = new Dictionary<int, List<string>>();
            // Keyed by record index for valid records that had defaults filled in.
            var defaultsApplied = new Dictionary<int, List<string>>();
            var entities = new List<SecretRepositoryEntity>();
            var validRows = new Dictionary<int, int>(); //row id => entity id
            var rows = new List<string[]>();

            ConnectionSettings2 temp;
            var failedToConvert = 0;
            var count = 0;
            while (_parser.TryGetNext(out temp))
            {
                SecretRepositoryEntity entity = null;
                var secret = new ExternalSecret
                {
                    Type = SecretType.Rdp,
                    WrongValues = [],
                    DefaultValues = [],
                    PropertyValues = GetValues(temp, out var password)
                };
                try { entity = _mapper.Map<Secret>(secret); }
                catch (Exception e) { _log.LogError(e, "Could not parse line"); }
                // For example, if record 0 maps cleanly, record 1 has wrong values and record 2
                // maps cleanly, then validRows is {0:0, 2:1}, result is {1:[...]} and
                // failedToConvert is 1.
                if (entity != null && secret.WrongValues.Count == 0)
                {
                    entities.Add(entity);
                    validRows[count] = entities.Count - 1;
                    if (secret.DefaultValues.Count != 0) defaultsApplied[count] = secret.DefaultValues;
                }
                else
                {
                    failedToConvert++;
                    result[count] = secret.WrongValues;
                }
                // Every record gets a row, valid or not, so an index in Rows lines up with the
                // keys of the three dictionaries.
                rows.Add(GetRow(temp, password));
                count++;
            }
            // All work is done synchronously; the task is already complete when returned.
            return Task.FromResult<IExternalStorageContent>(new ConversionReport
            {
                Rows = rows,
                Entities = entities,
                ValidRows = validRows,
                InvalidRows = result,
                DefaultsApplied = defaultsApplied,
                FailedToConvertRecordsCount = failedToConvert
            });
        }

        private Dictionary<string, object> GetValues(ConnectionSettings2 temp, out string decryptedPassword)
        {
            // Falls back to the connection's Name when DisplayName is null, empty or whitespace.
            var name = string.IsNullOrWhiteSpace(temp.DisplayName) ? temp.Name : temp.DisplayName;
            var values = new Dictionary<string, object>();
            // The password stays empty on the Mac build or when decryption fails, and the Password
            // key is added only on success.
            decryptedPassword = "";

            if (!_appSettings.IsMacApp)
            {
                if (_winDecryptPassword.TryDecryptRdcMan(temp.Password, out decryptedPassword))
                    values.Add("Password", decryptedPassword);
            }
            // Color Depth is the only optional key; every other key is added even when its value
            // is null.
            if (temp.ColorDepth != null) values.Add("Color Depth", temp.ColorDepth);
            values.Add("Name", name);
            values.Add("Computer", temp.Name);
            values.Add("Username", temp.UserName);
            values.Add("Port", temp.Port);
            values.Add("Height", temp.Height);
            values.Add("Width", temp.Width);
            values.Add("Redirect Printers", temp.RedirectPrinters);
            values.Add("Redirect Drives", temp.RedirectDrives);
            values.Add("Redirect Clipboard", temp.RedirectClipboard);
            values.Add("Redirect Smart Cards", temp.RedirectSmartCards);
            values.Add("Audio Redirection", DecodeAudioMode(temp.AudioRedirection));
            values.Add("Same Size As Client Area", temp.SameSizeAsClientArea);
            values.Add("Audio Capture Redirection", DecodeAudioCaptureMode(temp.AudioCaptureRedirection));
            values.Add("Connect To Console", temp.ConnectToConsole);
            return values;
        }

        private string[] GetRow(ConnectionSettings2 temp, string decryptedPassword)
        {
            var name = string.IsNullOrWhiteSpace(temp.DisplayName) ? temp.Name : temp.DisplayName;
            // The column order is fixed and consumers read it by position. A null colour depth
            // becomes "", audio capture is left out, and the last two columns are always empty.
            return new[]
            {
                name,
                temp.Name,
                temp.Port,
                temp.UserName,
                decryptedPassword,
                temp.Width,
                temp.Height,
                temp.SameSizeAsClientArea,
                temp.ColorDepth ?? "",
                temp.RedirectClipboard,
                temp.RedirectDrives,
                temp.RedirectSmartCards,
                temp.RedirectPrinters,
                DecodeAudioMode(temp.AudioRedirection),
                "",
                ""
            };
        }

        /// <summary>
        /// Null or whitespace gives "", any value containing "DoNotRedirect" gives "", and any
        /// other text gives "Record from this computer".
        /// </summary>
        private string DecodeAudioCaptureMode(string value)
        {
            var audioCaptureText = "";
            if (!string.IsNullOrWhiteSpace(value))
                audioCaptureText = value.Contains("DoNotRedirect") ? "" : "Record from this computer";
            return audioCaptureText;
        }
        /// <summary>
        /// Only the exact, case-sensitive values "Redirect" and "RedirectToLocal" are recognised;
        /// null or anything else gives "Do Not Play".
        /// </summary>
        private string DecodeAudioMode(string value)
        {
            switch (value)
            {
                case "Redirect": return "Play on the Remote Computer";
                case "RedirectToLocal": return "Play on this computer";
                default: return "Do Not Play";
            }
        }
    }
}
