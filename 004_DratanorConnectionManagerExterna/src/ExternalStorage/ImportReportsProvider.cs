/*
 * Writes two kinds of CSV report after an import: rows that received default values and then
 * imported without errors, and rows that failed validation or import. Each public method runs its
 * private counterpart on the thread pool. That counterpart resolves settings and the conversion
 * report through GetCsvConfiguration, then writes a header and the matching rows into an in-memory
 * CsvWriter. The text is saved to a new file beside the source path only if at least one row was
 * written, and that path is stored on the ImportResult as PathToDefaults or PathToFailed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CsvHelper;
using CsvHelper.Configuration;
using Dratanor.ConnectionManager.Common.Models.Import;
using Dratanor.ConnectionManager.ExternalStorage;
using Dratanor.ConnectionManager.ExternalStorage.Models;

namespace Mappings
{
    internal sealed class CsvImportReportsProvider : IImportReportsProvider<CsvFile>, IImportReportsProvider
    {
        /// <summary>
        /// Content that is not an IConversionReport becomes null through the as cast, and
        /// GetCsvConfiguration then replaces it with a report built from the import results.
        /// </summary>
        public Task CreateDefaultsReport(string filePath, CsvFile storageSettings, IExternalStorageContent content, ImportResult importResult)
        {
            return Task.Run(() => CreateDefaultsReport(filePath, storageSettings, content as IConversionReport, importResult));
        }
        
        public Task CreateFailedImportReport(string filePath, CsvFile storageSettings, IExternalStorageContent content, ImportResult importResult)
        {
            var t = Task.Run(() => CreateFailedReport(filePath, storageSettings, content as IConversionReport, importResult));

            return t;
        }
        
        /// <summary>
        /// Row i is reported only when DefaultsApplied has an entry for i and the import result at
        /// ValidRows[i] has no errors; its fields are followed by the messages held in
        /// DefaultsApplied.
        /// </summary>
        private void CreateDefaultsReport(string filePath, CsvFile storageSettings, IConversionReport conversionReport, ImportResult result)
        {
            // Passed by ref so the fallback settings and report chosen there replace the locals
            // used below.
            CsvConfiguration csvConfiguration = GetCsvConfiguration(ref storageSettings, ref conversionReport, result);
            
            var defaultsApplied = conversionReport.DefaultsApplied;
            
            // The CSV is buffered in memory so nothing reaches disk unless a row qualifies; the
            // reader and the writer share this one stream.
            using (var writer = new MemoryStream())
            using (var reader = new StreamReader(writer))
            using (var sw = new StreamWriter(writer))
            using (var csvWriter = new CsvWriter(sw, csvConfiguration))
            {
                bool shouldSave = false;
                AddHeaderIfRequired(storageSettings, StringResources.ReadString(687), csvWriter);
                
                for (int i = 0; i < conversionReport.Rows.Count; i++)
                {
                    List<string> errorsList = null;
                    List<string> errors = null;
                    
                    bool isDefaultsApplied = defaultsApplied.TryGetValue(i, out errors);

                    if (isDefaultsApplied)
                    {
                        // ValidRows maps the conversion row index to the ImportResults key, so
                        // these are the errors from importing that row.
                        errorsList = result.ImportResults[conversionReport.ValidRows[i]];
                    }

                    // only rows that got defaults and were imported without errors are logged
                    if (isDefaultsApplied && errorsList.Count == 0)
                    {
                        shouldSave = true;
                        WriteRowWithError(conversionReport.Rows[i], errors, csvWriter);
                    }
                }

                // Flushing moves the StreamWriter buffer into the MemoryStream, and rewinding lets
                // WriteToFile read from the first byte; skipping either would leave the file empty
                // or cut short.
                sw.Flush();
                writer.Position = 0;

                // A header alone does not count, so a run with no qualifying rows creates no file
                // and leaves the result path unchanged.
                if (shouldSave == false)
                {
                    return;
                }
                
                WriteToFile(reader, ref filePath, StringResources.ReadString(704));

                result.PathToDefaults = filePath;
            }
        }
        
        /// <summary>
        /// Reports each row that is in InvalidRows, with its validation errors, or that passed
        /// validation but has import errors at ImportResults[ValidRows[i]].
        /// </summary>
        private void CreateFailedReport(string filePath, CsvFile storageSettings, IConversionReport conversionReport, ImportResult result)
        {
            CsvConfiguration csvConfiguration = GetCsvConfiguration(ref storageSettings, ref conversionReport, result);
            
            var rowsWithErrors = conversionReport.InvalidRows;
            
            using (var writer = new MemoryStream())
            using (var reader = new StreamReader(writer))
            using (var sw = new StreamWriter(writer))
            using (var csvWriter = new CsvWriter(sw, csvConfiguration))
            {
                bool shouldSave = false;
                AddHeaderIfRequired(storageSettings, StringResources.ReadString(723), csvWriter);
                
                for (int i = 0; i < conversionReport.Rows.Count; i++)
                {
                    List<string> errorsList = null;
                    
                    // When InvalidRows is null, every row counts as invalid and errorsList stays
                    // null, so rows are written with their values only.
                    bool isInvalid = rowsWithErrors == null || rowsWithErrors.TryGetValue(i, out errorsList);

                    if (isInvalid == false)
                    {
                        errorsList = result.ImportResults[conversionReport.ValidRows[i]];
                    }

                    // if row does not have any errors, don't log errors
                    if (!isInvalid && errorsList.Count == 0 )
                    {
                        continue;
                    }
                    else
                    {
                        shouldSave = true;
                        WriteRowWithError(conversionReport.Rows[i], errorsList, csvWriter);
                    }
                    
                }

                sw.Flush();
                writer.Position = 0;

                if (shouldSave == false)
                {
                    return;
                }

                WriteToFile(reader, ref filePath, StringResources.ReadString(736));

                result.PathToFailed = filePath;
            }
        }

        /// <summary>
        /// Without settings, the longer layout is used when a report exists and the shorter default
        /// layout otherwise. A missing report is rebuilt with one row per ImportResults entry, each
        /// copied to an array. The delimiter comes from the resolved settings, and values use the
        /// invariant culture.
        /// </summary>
        private CsvConfiguration GetCsvConfiguration(ref CsvFile storageSettings, ref IConversionReport conversionReport,
            ImportResult result)
        {
            storageSettings = storageSettings ?? (conversionReport != null ? ConversionReportToCsvFile : DefaultCsvFile);
            conversionReport = conversionReport ?? new ConversionReport
            {
                Rows = result.ImportResults.Select(it => it.ToArray()).ToList()
            };

            return new CsvConfiguration(CultureInfo.InvariantCulture) {Delimiter = storageSettings.Delimeter};
        }

        /// <summary>
        /// Writes every configured header name except the first, then the report's extra column
        /// title; for DefaultCsvFile, 7 names give 6 fields plus the title.
        /// </summary>
        private void AddHeaderIfRequired(CsvFile storageSettings, string header, CsvWriter csvWriter)
        {
            if (storageSettings.HasHeader == false)
            {
                return;
            }

            foreach (var t in storageSettings.Header.Skip(1))
            {
                csvWriter.WriteField(t);
            }
            
            csvWriter.WriteField(header);
            csvWriter.NextRecord();
        }
        
        /// <summary>
        /// Error messages follow the row values as extra fields, one per message; a null list adds
        /// none.
        /// </summary>
        private void WriteRowWithError(string[] rowValues, List<string> errors, CsvWriter csvWriter)
        {
            foreach (var value in rowValues)
            {
                csvWriter.WriteField(value);
            }

            if (errors != null)
            {
                foreach (var error in errors)
                {
                    csvWriter.WriteField(error);
                }
            }

            csvWriter.NextRecord();
        }
        
        /// <summary>
        /// Text from the last '.' onward is dropped and the report suffix plus another resource
        /// string are appended. If that path exists, pathFormat is formatted with 1, 2, and so on
        /// until a free name is found. A path with no '.' makes LastIndexOf return -1, and
        /// Substring then throws ArgumentOutOfRangeException. The chosen path is returned through
        /// filePath.
        /// </summary>
        private void WriteToFile(StreamReader reader, ref string filePath, string textToAdd)
        {
            var index = 0;
            
            var s = reader.ReadToEnd();

            filePath = filePath.Substring(0, filePath.LastIndexOf('.'));
            filePath = filePath + textToAdd;
            var pathFormat = filePath + StringResources.ReadString(751);
            filePath = filePath + StringResources.ReadString(772);

            while (File.Exists(filePath))
            {
                index++;

                filePath = string.Format(pathFormat, index);
            }

            File.WriteAllText(filePath, s);
        }

        /// <summary>
        /// Fallback settings used by GetCsvConfiguration when none are passed; both headers start
        /// with an empty entry that AddHeaderIfRequired skips.
        /// </summary>
        private static readonly CsvFile ConversionReportToCsvFile;
        private static readonly CsvFile DefaultCsvFile;
        static CsvImportReportsProvider()
        {
            ConversionReportToCsvFile = new CsvFile()
            {
                Delimeter = StringResources.ReadString(781),
                HasHeader = true,
                Header = new string[]
                {
                    "",
                    StringResources.ReadString(53),
                    StringResources.ReadString(784),
                    StringResources.ReadString(87),
                    StringResources.ReadString(803),
                    StringResources.ReadString(126),
                    StringResources.ReadString(820),
                    StringResources.ReadString(845),
                    StringResources.ReadString(872),
                    StringResources.ReadString(901),
                    StringResources.ReadString(924),
                    StringResources.ReadString(949),
                    StringResources.ReadString(984),
                    StringResources.ReadString(1025),
                    StringResources.ReadString(1070),
                    StringResources.ReadString(1121),
                    StringResources.ReadString(1132)
                }
            };
            
            DefaultCsvFile = new CsvFile()
            {
                Delimeter = StringResources.ReadString(781),
                HasHeader = true,
                Header = new string[]
                {
                    "",
                    StringResources.ReadString(53),
                    StringResources.ReadString(44),
                    StringResources.ReadString(784),
                    StringResources.ReadString(87),
                    StringResources.ReadString(803),
                    StringResources.ReadString(126)
                }
            };
        }
    }
}
