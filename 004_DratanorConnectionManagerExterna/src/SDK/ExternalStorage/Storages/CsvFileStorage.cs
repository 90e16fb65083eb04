/*
 * Reads a CSV file of connection entries and turns each row into a secret entity through
 * AutoMapper. Open checks the settings, opens the first listed file and reads the header row when
 * one is declared. For the Devolution layout it also validates that header and sets the column
 * mappings and secret type. ReadAllContent must follow Open, because it reads the remaining rows
 * from the same parser. It returns a ConversionReport that keeps every raw row and links row
 * numbers to built entities, wrong values or applied defaults.
 */
using AutoMapper;
using CsvHelper;
using CsvHelper.Configuration;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Exceptions.Abstract;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Models.Security;
using Dratanor.ConnectionManager.ExternalStorage.Models;
using Mappings;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Dratanor.ConnectionManager.ExternalStorage
{
    internal sealed class CsvFileStorage : ExternalStorageBase<CsvFile>
    {
        private readonly IMapper _mapper;
        private StreamReader _streamReader;
        private CsvParser _csvParser;
        private readonly ILogger _logger;
        private CsvFile _csvFile;

        public CsvFileStorage(ILogger<CsvFileStorage> log ,IMapper mapper)
        {
            _mapper = mapper;
            _logger = log;
        }

        /// <summary>
        /// Expected Devolution header, compared in order by IsValidHeader after "Title" has been
        /// put in front of the file's own header, so position matters as well as text.
        /// </summary>
        private static readonly string[] ValidHeader = new[] {
            "Title",
            StringResources.ReadString(367),
            StringResources.ReadString(396),
            StringResources.ReadString(431),
            "Host Name",
            StringResources.ReadString(446),
            StringResources.ReadString(457),
            StringResources.ReadString(480),
            StringResources.ReadString(497),
            StringResources.ReadString(518),
            StringResources.ReadString(531),
            "Username",
            StringResources.ReadString(540),
            StringResources.ReadString(577),
            StringResources.ReadString(610),
            StringResources.ReadString(647),
            StringResources.ReadString(674),
        };

        /// <summary>
        /// The parser is disposed before the reader it wraps; the null checks cover calls made
        /// before Open, or after Open threw before creating them.
        /// </summary>
        public override void Dispose()
        {
            _csvParser?.Dispose();
            _streamReader?.Dispose();
        }

        public override void Open(CsvFile csvFile)
        {
            if (csvFile == null)
            {
                throw new ArgumentNullException(nameof(csvFile));
            }

            if (csvFile.Files == null || csvFile.Files.Count == 0)
            {
                throw new ArgumentException(StringResources.ReadString(16));
            }

            // Only the first listed file is opened; any further entries in Files are never read.
            if (!File.Exists(csvFile.Files[0]))
            {
                throw new ArgumentException(StringResources.ReadString(16));
            }

            _csvFile = csvFile;
            // FileShare.ReadWrite lets the file be opened even while another process holds it open
            // for writing.
            _streamReader = new StreamReader(
                 new FileStream(
                     _csvFile.Files[0],
                     FileMode.Open,
                     FileAccess.Read,
                     FileShare.ReadWrite)
            );

            var config = new CsvConfiguration(CultureInfo.InvariantCulture);

            // The Devolution layout keeps the configuration's default delimiter and ignores the
            // caller's Delimeter setting.
            if (_csvFile.IsDevolutionCsv)
            {
                config.HasHeaderRecord = true;
            }
            else
            {
                config.Delimiter = _csvFile.Delimeter;
                config.HasHeaderRecord = _csvFile.HasHeader;
            }

            _csvParser = new(_streamReader, config);

            string[] header = default;
            // The header is read here from _csvFile.HasHeader, not from the config flag, and this
            // consumes the first record, so ReadAllContent starts at the first data row.
            if (_csvFile.HasHeader)
            {
                _ = _csvParser.Read();
                header = _csvParser.Record;
            }


            if (csvFile.IsDevolutionCsv)
            {
                // The file's header has no Title column, so one is put in front to match
                // ValidHeader; the stored Header is then one column longer than each data row.
                var tempHeader = header.ToList();
                tempHeader.Insert(0, "Title");
                _csvFile.Header = tempHeader.ToArray();

                if (IsValidHeader(csvFile))
                {
                    // Indices point into data rows, not into the padded header: "Host Name" is
                    // ValidHeader position 4 but row column 3, and "Username" is position 11 but
                    // row column 10.
                    _csvFile.Mappings = new()
                    {
                        ["Type"] = 0,
                        ["Host Name"] = 3,
                        ["Port"] = 9,
                        ["Username"] = 10,
                        ["Password"] = 11,
                        ["Domain"] = 12,
                        ["Description"] = 13,
                    };

                    _csvFile.SecretType = SecretType.Any;
                }
                else
                {
                    throw new Exception("Invalid csv header. Check README.md for more information");
                }

                return;
            }
        }

        /// <summary>
        /// Row numbers i count data rows from 0, and the same number keys ValidRows, InvalidRows
        /// and DefaultsApplied and indexes Rows.
        /// </summary>
        public override async Task<IExternalStorageContent> ReadAllContent()
        {
            var wrongValues = new Dictionary<int, List<string>>();
            var defaultValues = new Dictionary<int, List<string>>();
            var entities = new List<SecretRepositoryEntity>();
            var mappedRows = new Dictionary<int, int>();
            var allRows = new List<string[]>();
            var failedToConverRecordsCount = 0;

            for (int i = 0; await _csvParser.ReadAsync(); i++)
            {
                var row = _csvParser.Record;

                SecretRepositoryEntity entity = default;
                // WrongValues and DefaultValues start empty and are read only after mapping, so
                // any entries in them come from the mapping step.
                var externalSecret = new ExternalSecret
                {
                    Type = _csvFile.SecretType,
                    WrongValues = new List<string>(),
                    DefaultValues = new List<string>(),
                    PropertyValues = GetDictionaryFromRow(row)
                };

                try
                {
                    entity = _mapper.Map<Secret>(externalSecret);
                }
                catch(Exception ex)
                {
                    // A mapping exception is only logged at debug level; entity stays default, so
                    // the row is counted as failed, possibly with an empty wrong-values list.
                    _logger.LogDebug(ex, "Failed to map secret");
                }

                if (entity != default && externalSecret.WrongValues.Count == 0)
                {
                    if (_csvFile.IsDevolutionCsv)
                    {
                        // A non-blank Domain becomes a prefix, so Domain "CORP" with user "alice"
                        // gives the user name "CORP\alice"; a blank Domain leaves the name
                        // unchanged.
                        var folderPath = string.IsNullOrWhiteSpace(externalSecret.PropertyValues["Domain"] as string) ? string.Empty : externalSecret.PropertyValues["Domain"] + "\\";
                        if (entity is RdpSecret rdp)
                        {
                            if (!string.IsNullOrWhiteSpace(externalSecret.PropertyValues["UserName"] as string))
                            {
                                (((SecretRepositoryEntity)(entity as RdpSecret)).Credentials as EmbededCredentials).UserName = folderPath + (externalSecret.PropertyValues["UserName"] as string);
                            }
                        }
                        else if (entity is SshSecret ssh)
                        {
                            if (!string.IsNullOrWhiteSpace(externalSecret.PropertyValues["UserName"] as string))
                            {
                                (((SecretRepositoryEntity)(entity as SshSecret)).Credentials as EmbededCredentials).UserName = folderPath + (externalSecret.PropertyValues["UserName"] as string);
                            }
                        }
                    }

                    entities.Add(entity);
                    // Links the row to its entity's index: if row 0 fails and row 1 maps,
                    // mappedRows[1] is 0.
                    mappedRows[i] = entities.Count - 1;

                    if (externalSecret.DefaultValues.Count != 0)
                    {
                        // Rows whose mapping applied no defaults get no entry here.
                        defaultValues[i] = externalSecret.DefaultValues;
                    };
                }
                else
                {
                    failedToConverRecordsCount++;
                    wrongValues[i] = externalSecret.WrongValues;
                }

                // Every row is kept, valid or not, so all row numbers in the report index this
                // list.
                allRows.Add(row);
            }

            return new ConversionReport
            {
                Rows = allRows,
                Entities = entities,
                ValidRows = mappedRows,
                InvalidRows = wrongValues,
                DefaultsApplied = defaultValues,
                FailedToConvertRecordsCount = failedToConverRecordsCount
            };
        }

        /// <summary>
        /// Returns false when no header was declared or it is empty; otherwise it needs an exact,
        /// ordered match with ValidHeader.
        /// </summary>
        private bool IsValidHeader(CsvFile csvFile)
        {
            if (csvFile.HasHeader)
            {
                if (csvFile.Header.Count() > 0)
                {
                    return ValidHeader.SequenceEqual(csvFile.Header);
                }
            }

            return false;
        }

        private Dictionary<string, object> GetDictionaryFromRow(string[] row)
        {
            // Each mapped cell is trimmed; a row with fewer columns than the highest mapped index
            // throws here, outside ReadAllContent's try block, ending the whole read.
            return _csvFile.Mappings.ToDictionary(m => m.Key, m => (object)row[m.Value].Trim());
        }
    }
}
