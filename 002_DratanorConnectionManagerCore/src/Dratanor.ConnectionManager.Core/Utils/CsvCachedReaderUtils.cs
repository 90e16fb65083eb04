using CsvHelper;
using CsvHelper.Configuration;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Dratanor.ConnectionManager.Core.Utils
{
    /// <summary>
    /// A class for cached CSV file reader.
    /// This is done by extending CsvHelper library. https://joshclose.github.io/CsvHelper/
    /// </summary>
    public sealed class CsvCachedReader : IDisposable
    {
        /// <summary>
        /// One-based position in cachedRows, where 0 means before the first data row and
        /// cachedRows[id - 1] is the current row.
        /// </summary>
        private int currentCachedId = 0;
        private string[] current = null;
        private CsvParser reader = null;
        private string[] header = null;
        private int columnCount = 0;
        private bool hasHeader = false;
        /// <summary>
        /// Every data row read from the file is kept here, so moving back and forward again never
        /// rereads the file.
        /// </summary>
        private readonly List<string[]> cachedRows = new List<string[]>();
        /// <summary>
        /// Holds the result of the last file read; once it turns false, ReadNext stops going to the
        /// file.
        /// </summary>
        private bool allDataRead = true;


        /// <summary>
        /// A class constructor.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="delimiter"></param>
        /// <param name="hasHeader"></param>
        public CsvCachedReader(StreamReader reader, string delimiter, bool hasHeader)
        {
            if (reader == null)
                throw new ArgumentException("CSV reader can't be null!");
            if (string.IsNullOrEmpty(delimiter))
                throw new ArgumentException("CSV delimiter can't be empty string!");

            var config = new CsvConfiguration(System.Globalization.CultureInfo.InvariantCulture);
            config.Delimiter = delimiter;
            config.HasHeaderRecord = hasHeader;
            this.HasHeader = hasHeader;

            // With leaveOpen false, disposing the parser also disposes the StreamReader passed in.
            this.reader = new CsvParser(reader, config, false);
        }

        public bool HasHeader {
            get => hasHeader;
            internal set=> hasHeader = value;
        }

        public string[] Header => this.header;

        public string[] CurrentRecord => this.current;

        public int ColumnCount => this.columnCount;

        public void Dispose()
        {
            // Setting the parser to null makes a second Dispose call do nothing.
            if (this.reader != null)
            {
                this.reader.Dispose();
                this.reader = null;
            }
        }

        public string GetColumnValue(int column)
        {
            // No current row, or a column past its end, gives null.
            if (this.current == null || this.current.Length <= column || column == -1)
                return null;

            return this.current[column];
        }

        /// <summary>
        /// Return column value of current row.
        /// Method don't move the index on the CSV file.
        /// </summary>
        /// <param name="column">The column name (case sensitive) to retrieve column value. Valid value "{Name}" and "#{Index}" CSV file has no header, Index start from 1.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public string GetColumnValue(string column)
        {
            if (string.IsNullOrEmpty(column))
                throw new ArgumentException("GetColumnValue(string), invalid name.");

            int idx;

            if (!this.HasHeader)
            {
                // valid column name #{Index}, CSV file without header
                if (!column.StartsWith("#"))
                    throw new ArgumentException("GetColumnValue(string), invalid name.");

                // For example "#3" gives index 2, and "#0" gives -1, which returns null.
                var tag = column.Split(new string[] { "#" }, StringSplitOptions.RemoveEmptyEntries);
                if (tag == null || tag.Length != 1 || !int.TryParse(tag[0], out int parsed))
                    throw new ArgumentException("GetColumnValue(string), invalid name.");

                return GetColumnValue(parsed - 1);
            }

            // Names must match the header text exactly, including case.
            idx = Array.IndexOf(this.header, column);
            if (idx == -1)
                throw new ArgumentException("GetColumnValue(string), invalid name.");

            if (this.current == null || this.current.Length <= idx)
                return null;
            else
                return this.current[idx];
        }

        /// <summary>
        /// Async read net row.
        /// </summary>
        /// <returns></returns>
        public async Task<bool> ReadNext()
        {
            bool result = false;
            // The new position is committed only if a row is found, so a failed read leaves the
            // current row in place.
            int nextCachedId = currentCachedId + 1;

            // read the header row first when the CSV file has a header.
            if (currentCachedId == 0 && HasHeader && header == null)
                await GetHeader();

            // After ReadPrevious, rows are served from the cache until the position catches up
            // with what has been read.
            if (nextCachedId <= cachedRows.Count)
            {
                // Cached row has been read, move the index.
                current = cachedRows[nextCachedId - 1];
                result = true;
            }
            else if (allDataRead)
            {
                // Cached rows have been read, read from file.
                result = await ReadFromFile();
            }

            if (result)
                currentCachedId = nextCachedId;
            return result;
        }

        // Read the next row from the file and add it to the cache.
        private async Task<bool> ReadFromFile()
        {
            allDataRead = await reader.ReadAsync();
            if (allDataRead)
            {
                // when there is no header and column count has not been set.
                if (HasHeader == false && columnCount == 0)
                    columnCount = reader.Record.Length;
                current = reader.Record;
                cachedRows.Add(reader.Record);
            }
            return allDataRead;
        }

        // When the CSV file has a header, read the header.
        private async Task<bool> GetHeader()
        {
            if (!await reader.ReadAsync())
                return false;
            header = reader.Record;
            columnCount = header.Length;
            return true;
        }

        /// <summary>
        /// Read current row to previous.
        /// </summary>
        /// <returns></returns>
        public bool ReadPrevious()
        {
            // At or before the first row there is nothing to go back to.
            if (currentCachedId <= 1)
                return false;
            // From position 3 this moves to 2 and returns cachedRows[1].
            current = this.cachedRows[--currentCachedId - 1];
            return true;
        }
    }
}
