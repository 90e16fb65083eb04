using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.ExternalStorage.Models;
using Mappings;
using AutoMapper;
using DryIoc;
using Microsoft.Extensions.Logging;

namespace Dratanor.ConnectionManager.ExternalStorage
{
    /// <summary>
    /// Provides functionality for reading and parsing RDP files and converting them into a list of secrets.
    /// </summary>
    internal sealed class RdpFileStorage : ExternalStorageBase<RdpFiles>
    {
        /// <summary>
        /// The reader used for reading the underlying storage data.
        /// </summary>
        private StreamReader _reader;

        /// <summary>
        /// An instance of a mapper used for transforming source objects into destination objects.
        /// </summary>
        private readonly IMapper _mapper;

        /// <summary>
        /// A windows-only interface that provides access to the rdp password decryption methods.
        /// </summary>
        private readonly IWinRdpDecryptPassword _winRdpPasswordDecryptor;

        /// <summary>
        /// A service for reading rdp connection records.
        /// </summary>
        private readonly IRecordReader<RdpConnectionRecord> _parser;

        /// <summary>
        /// A service that provides access to application settings based on the current host OS.
        /// </summary>
        private readonly IAppSettings _appSettings;

        /// <summary>
        /// An instance of logger for writing the log messages.
        /// </summary>
        private readonly ILogger<RdpFileStorage> _log;

        /// <summary>
        /// A list containing file paths for all the files this storage have to read and parse.
        /// </summary>
        private List<string> _files;

        /// <summary>
        /// Initializes a new instance of the <see cref="RdpFileStorage"/> class.
        /// </summary>
        /// <param name="scope">An instance of a DI container used to retrieve service instances.</param>
        /// <param name="log">An instance of logger for writing the log messages.</param>
        /// <param name="mapper">An instance of a mapper for configuring the property mappings.</param>
        /// <param name="parser">An instance of a reader for converting rdp file content into connection records.</param>
        /// <param name="appSettings">A service that provides access to application settings based on the current host OS.</param>
        public RdpFileStorage(IResolverContext scope, ILogger<RdpFileStorage> log, IMapper mapper, IRecordReader<RdpConnectionRecord> parser, IAppSettings appSettings)
        {
            // Only the Windows decryptor is optional. The other services are stored as given.
            _mapper = mapper;
            _parser = parser;
            _appSettings = appSettings;
            _log = log;

            // On macOS the decryptor is never resolved and stays null. CreateProperties checks the
            // same IsMacApp flag, so it never calls the decryptor there.
            if (!appSettings.IsMacApp)
            {
                // ReturnDefault gives null rather than throwing when no decryptor is registered.
                _winRdpPasswordDecryptor = scope.Resolve<IWinRdpDecryptPassword>(IfUnresolved.ReturnDefault);
            }

            _files = new List<string>();
        }

        /// <inheritdoc />
        public override void Dispose()
        {
            // The using block in ReadAllContent has already disposed every reader it created.
            // StreamReader allows Dispose to be called again.
            _reader?.Dispose();
        }

        /// <inheritdoc />
        public override void Open(RdpFiles request)
        {
            // Files are checked and added one at a time. If a later path fails, the paths before
            // it stay in _files, and repeated calls keep adding to the list.
            if (request == null)
            {
                throw new ArgumentNullException("File paths is required");
            }

            if (request.Files == null || request.Files.Count == 0)
            {
                throw new ArgumentException("File paths is required");
            }

            foreach (string path in request.Files)
            {
                if (!File.Exists(path))
                {
                    throw new ArgumentException("File does not exist");
                }

                _files.Add(path);
            }
        }

        /// <inheritdoc />
        public override Task<IExternalStorageContent> ReadAllContent()
        {
            Dictionary<int, List<string>> invalidRows = new Dictionary<int, List<string>>();
            Dictionary<int, List<string>> appliedDefaults = new Dictionary<int, List<string>>();
            List<SecretRepositoryEntity> secrets = new List<SecretRepositoryEntity>();
            Dictionary<int, int> validRows = new Dictionary<int, int>();
            List<string[]> content = new List<string[]>();
            int failedRecords = 0;
            int resultRowNumber = 0;

            foreach (string path in _files)
            {
                try
                {
                    // The reader is closed when this block ends, so the parsing below works only
                    // from what Load took in.
                    using (_reader = new StreamReader(path))
                    {
                        _parser.Load(_reader);
                    }

                    // Only the first record of each file is read, so each file yields at most one
                    // row. The bool result is ignored.
                    _parser.TryGetNext(out RdpConnectionRecord item);

                    SecretRepositoryEntity entity = null;
                    // Both lists start empty. Any entry in WrongValues after mapping marks the
                    // record as invalid, even when mapping succeeded.
                    ExternalSecret secret = new ExternalSecret
                    {
                        WrongValues = new List<string>(),
                        DefaultValues = new List<string>(),
                        Type = SecretType.Rdp,
                        PropertyValues = CreateProperties(item, out string password)
                    };

                    try
                    {
                        // A mapping exception leaves entity null, so the record goes to
                        // invalidRows, possibly with an empty error list.
                        entity = _mapper.Map<Secret>(secret);

                    }
                    catch (Exception e)
                    {
                        _log.LogError(e, "Unable to map the secret");
                    }

                    if (entity != null && secret.WrongValues.Count == 0)
                    {
                        secrets.Add(entity);

                        // Maps a row number to that row's index in Entities. Example: rows 0 and 2
                        // valid, row 1 invalid gives {0:0, 2:1}.
                        validRows[resultRowNumber] = secrets.Count - 1;

                        if (secret.DefaultValues.Count != 0)
                        {
                            appliedDefaults[resultRowNumber] = secret.DefaultValues;
                        }
                    }
                    else
                    {
                        failedRecords++;

                        invalidRows[resultRowNumber] = secret.WrongValues;
                    }

                    // Rows are added for valid and invalid records alike, so each content index
                    // equals the row key used in the dictionaries.
                    content.Add(CreateRow(item, password));

                    // This increments only after a file parses. A file that throws adds no row and
                    // no key but still counts toward failedRecords.
                    resultRowNumber++;
                }
                catch (Exception e)
                {
                    failedRecords++;

                    _log.LogError(e, "Failed to parse the RDP contents");
                }
            }

            // All work is synchronous, so an already completed task is returned.
            Task<IExternalStorageContent> task = Task.FromResult((IExternalStorageContent)new ConversionReport
            {
                Rows = content,
                Entities = secrets,
                ValidRows = validRows,
                InvalidRows = invalidRows,
                DefaultsApplied = appliedDefaults,
                FailedToConvertRecordsCount = failedRecords
            });

            return task;
        }

        private Dictionary<string, object> CreateProperties(RdpConnectionRecord item, out string password)
        {
            // Stays empty on macOS or when decryption fails. In that case "password" is left out
            // of the properties and the row gets an empty password cell.
            password = "";

            Dictionary<string, object> results = new Dictionary<string, object>();

            // The decryptor is used only under the same non-Mac condition that resolved it in the
            // constructor.
            if (!_appSettings.IsMacApp)
            {
                if (_winRdpPasswordDecryptor.TryDecryptRdpPassword(item.Password, out password))
                {
                    results.Add("password", password);
                }
            }

            results.Add("name", item.FullAddress);
            results.Add("serverName", item.FullAddress);
            results.Add("username", item.Username);
            // RDP records supply no domain, so an empty value is given.
            results.Add("domain", "");
            results.Add("displaySize.width", item.DesktopWidth);
            results.Add("displaySize.height", item.DesktopHeight);
            results.Add("colorDepth", (int)item.SessionBPP);
            // The redirection flags go to the mapper as raw values, while CreateRow turns them
            // into "True"/"False" text.
            results.Add("redirection.redirectClipboard", item.RedirectClipboards);
            results.Add("redirection.mapDrives", item.RedirectDrives);
            results.Add("redirection.redirectPrinters", item.RedirectPrinters);
            results.Add("redirection.redirectSmartCards", item.RedirectSmartCards);
            results.Add("redirection.soundMode", ConvertAudioSoundMode(item.AudioPlayback));
            results.Add("redirection.audioCaptureMode", item.AudioCaptureMode);

            return results;
        }

        private string[] CreateRow(RdpConnectionRecord item, string password)
        {
            // Columns are positional. Empty strings hold the slots that an RDP record cannot fill,
            // so removing or reordering entries shifts every later column.
            return new string[]
            {
                item.FullAddress,
                item.FullAddress,
                "",
                item.Username,
                password,
                item.DesktopWidth.ToString(),
                item.DesktopHeight.ToString(),
                "",
                ((int)item.SessionBPP).ToString(),
                "",
                (item.RedirectClipboards != 0).ToString(),
                (item.RedirectDrives != 0).ToString(),
                (item.RedirectPrinters != 0).ToString(),
                (item.RedirectSmartCards != 0).ToString(),
                ConvertAudioSoundMode(item.AudioPlayback),
                (item.AudioCaptureMode != 0).ToString()
            };
        }

        private string ConvertAudioSoundMode(RdpConnectionRecord.AudioMode audioMode)
        {
            // Any value other than local or remote playback, including unknown ones, becomes
            // "DisableSound".
            switch (audioMode)
            {
                case RdpConnectionRecord.AudioMode.LocalPlayback:
                    return "PlayOnClient";

                case RdpConnectionRecord.AudioMode.RemotePlayback:
                    return "PlayOnRemote";

                case RdpConnectionRecord.AudioMode.NoPlayback:
                default:
                    return "DisableSound";
            }
        }
    }
}
