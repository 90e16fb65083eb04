/*
 * Writes CSV reports after an import. One report lists rows that had defaults applied and then
 * imported without messages. The other lists rows that failed conversion or returned import
 * messages. Both public methods run on the thread pool and pick settings and content, substituting
 * defaults when either is null. They write a header and rows into a memory stream and save a new
 * file beside the source path only if at least one row was written. That path is then recorded on
 * the ImportResult. Row index i in the report reaches its ImportResults entry through
 * ValidRows[i].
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
using Dratanor.ConnectionManager.ExternalStorage.Models;

namespace Dratanor.ConnectionManager.ExternalStorage
{
  internal sealed class ImportCsvReportsProvider : IImportReportsProvider<CsvFile>
  {
    /// <summary>
    /// defaultSettings applies when settings are null but a report exists. defaultImportSettings
    /// applies when both are null. Each header starts with an empty entry that WriteHeader skips.
    /// </summary>
    private static readonly CsvFile defaultSettings;
    private static readonly CsvFile defaultImportSettings;

    static ImportCsvReportsProvider()
    {
      defaultSettings = new CsvFile()
      {
        Delimeter = ",",
        HasHeader = true,
        Header = new[] { "", "DeviceGroup", "SecretType", "DeviceName", "DNSHostName", "HostAddress", "HostPort", "OperatingSystemType", "OperatingSystemVersion", "Description", "CredentialPath", "Username", "DomainName", "IsDomainAccount" }
      };
      defaultImportSettings = new CsvFile()
      {
        Delimeter = ",",
        HasHeader = true,
        Header = new[] { "", "DeviceGroup", "ConnectionType", "SecretType", "DeviceName", "DNSHostName", "HostAddress"}
      };
    }

    public Task CreateDefaultsReport(string filePath, CsvFile storageSettings, IExternalStorageContent content, ImportResult importResult)
    {
      return Task.Run(() => CreateDefaultsImportReport(filePath, storageSettings, content as IConversionReport, importResult));
    }

    public Task CreateFailedImportReport(string filePath, CsvFile storageSettings, IExternalStorageContent content, ImportResult importResult)
    {
      return Task.Run(() => CreateFailedReport(filePath, storageSettings, content as IConversionReport, importResult));
    }

    private void CreateDefaultsImportReport(string filePath, CsvFile storageSettings, IConversionReport content, ImportResult importResult)
    {
      var config = csvConfiguration(ref storageSettings, ref content, importResult);
      var defaults = content.DefaultsApplied;
      using (var memoryStream = new MemoryStream())
      using (var reader = new StreamReader(memoryStream))
      using (var writer = new StreamWriter(memoryStream))
      using (var csv = new CsvWriter(writer, config, false))
      {
        bool isEmpty = true;
        WriteHeader(storageSettings, "ErrorInfo", csv);
        for (int i = 0; i < content.Rows.Count; i++)
        {
          List<string> importInfo = null;
          // The short-circuit reads ImportResults only for rows that have defaults. A defaulted
          // row whose import returned messages is left out here, and CreateFailedReport writes it
          // instead.
          if (defaults.TryGetValue(i, out var defaultInfo)
          && (importInfo = importResult.ImportResults[content.ValidRows[i]]).Count == 0)
          {
            isEmpty = false;
            WriteRow(content.Rows[i], defaultInfo, csv);
          }
        }
        // Flush moves the buffered text into memoryStream. Rewinding is needed, otherwise
        // ReadToEnd would start at the end and return an empty report.
        writer.Flush();
        memoryStream.Position = 0;
        if (!isEmpty)
        {
          CompleteImportReport(reader, ref filePath, Resources.Strings.ImportDefaultsReportFileSuffix);
          importResult.PathToDefaults = filePath;
        }
      }
    }

    private void CreateFailedReport(string filePath, CsvFile storageSettings, IConversionReport content, ImportResult importResult)
    {
      var config = csvConfiguration(ref storageSettings, ref content, importResult);  
      var errors = content.InvalidRows;
      using (var memoryStream = new MemoryStream())
      using (var reader = new StreamReader(memoryStream))
      using (var writer = new StreamWriter(memoryStream))
      using (var csv = new CsvWriter(writer, config, false))
      {
        bool isEmpty = true;
        WriteHeader(storageSettings, Resources.Strings.ErrorInfo, csv);
        for (int i = 0; i < content.Rows.Count; i++)
        {
          List<string> importInfo = null;
          // When InvalidRows is null every row counts as invalid and is written with null info,
          // which adds no extra fields. Otherwise rows found in InvalidRows carry their conversion
          // errors. All other rows are written only if their import produced messages.
          bool isInvalid = errors is null || errors.TryGetValue(i, out importInfo);
          if (!isInvalid)
          {
            importInfo = importResult.ImportResults[content.ValidRows[i]];
          }
          if (isInvalid || importInfo.Count > 0)
          {
            isEmpty = false;
            WriteRow(content.Rows[i], importInfo, csv);
          }
        }
        writer.Flush();
        memoryStream.Position = 0;
        if (!isEmpty)
        {
          CompleteImportReport(reader, ref filePath, Resources.Strings.ImportErrorsReportFileSuffix);
          importResult.PathToFailed = filePath;
        }
      }
    }
    
    /// <summary>
    /// The ref parameters hand the substituted settings and content back to the caller. The
    /// settings choice tests content before content is replaced, so a null report selects
    /// defaultImportSettings.
    /// </summary>
    private CsvConfiguration csvConfiguration(ref CsvFile storageSettings, ref IConversionReport content, ImportResult importResult)
    {
      storageSettings = storageSettings ?? (content != null ? defaultSettings : defaultImportSettings);
      content = content ?? new ContentWithReport()
      {
        Rows = importResult.ImportResults.Select(s => s.ToArray()).ToList()
      };
      var config = new CsvConfiguration(CultureInfo.InvariantCulture)
      {
        Delimiter = storageSettings.Delimeter
      };
      return config;
    }

    private void WriteHeader(CsvFile storageSettings, string additionalColumn, CsvWriter csv)
    {
      if (storageSettings.HasHeader)
      {
        // Skip(1) drops the leading header entry. The extra column is appended last so the header
        // lines up with the row fields plus the info fields.
        foreach (var column in storageSettings.Header.Skip(1))
        {
          csv.WriteField(column);
        }
        csv.WriteField(additionalColumn);
        csv.NextRecord();
      }
    }

    private void WriteRow(string[] item, List<string> info, CsvWriter csv)
    {
      foreach (var field in item)
      {
        csv.WriteField(field);
      }
      if (info != null )
      {
        foreach (var additional in info)
        {
          csv.WriteField(additional);

        }
      }
      csv.NextRecord();
    }

    /// <summary>
    /// filePath must contain a dot, otherwise Substring gets -1 and throws. The path is cut at its
    /// last dot, and the suffix and format resource are appended. If that file exists, i becomes 1
    /// and filePath is replaced by fileNameFormat formatted with 1, then 2, and so on, until a path
    /// is free.
    /// </summary>
    private void CompleteImportReport(StreamReader reader, ref string filePath, string fileSuffix)
    {
      int i = 0;
      string report = reader.ReadToEnd();
      filePath = filePath.Substring(0, filePath.LastIndexOf('.'));
      filePath += fileSuffix;
      string fileNameFormat = filePath + Resources.Strings.ImportErrorsReportFileSuffixDateFormat;
      filePath += Resources.Strings.ImportErrorsReportFileSuffixFormat;
      while (File.Exists(i <= 0 ? filePath : filePath = string.Format(fileNameFormat, i)))
      {
        ++i;
      }
      File.WriteAllText(filePath, report);
    }
  }
}
