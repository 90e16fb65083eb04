/*
 * Wraps the file reads and writes of local storage so that framework I/O exceptions come out as
 * the storage exception types, each carrying the path. A missing directory or file becomes
 * StorageFileNotFoundException, denied access becomes StorageFileAccessDeniedException, and any
 * other IOException becomes the read or write failure exception. Logging is optional: the static
 * logger stays null until SetLoggerFactory supplies a factory, and every log call is skipped while
 * it is null.
 */
using Dratanor.ConnectionManager.LocalStorage.Exceptions;
using Microsoft.Extensions.Logging;
using System;
using System.IO;

namespace LocalStorageServices
{
    internal static class FileHelper
    {
        /// <summary>
        /// Shared by all callers; a later SetLoggerFactory call replaces it, and passing a null
        /// factory sets it back to null, which turns logging off.
        /// </summary>
        private static Microsoft.Extensions.Logging.ILogger _logger;
        internal static void SetLoggerFactory(Microsoft.Extensions.Logging.ILoggerFactory factory)
        {
            _logger = factory?.CreateLogger(typeof(FileHelper));
        }
        #region File I/O Extensions

        /// <summary>
        /// Returns exactly the first length characters after StreamReader decodes them, so length
        /// counts characters and not file bytes; the rest of the file is ignored. For length 10 and
        /// a six-character file, ReadBlock returns 6 and the method throws
        /// StorageFileFailedToReadException; length 0 returns an empty string.
        /// </summary>
        public static string ReadTextBlock(string filePath, int length)
        {
            _logger?.LogDebug("ReadTextBlock: Attempting to read file {FilePath} ({Length} characters)", filePath, length);
            // The DirectoryNotFoundException and FileNotFoundException catches must come before
            // the IOException catch because both derive from it. A negative length throws
            // OverflowException from the array allocation, and no catch here handles it.
            try
            {
                using (FileStream fileStream = File.OpenRead(filePath))
                {
                    using (StreamReader streamReader = new StreamReader(fileStream))
                    {
                        char[] buffer = new char[length];
                        // ReadBlock keeps reading until the buffer is full or the stream ends, so
                        // a count below length means the file is shorter, not that one read came
                        // back partial.
                        int bytesRead = streamReader.ReadBlock(buffer, 0, length);
                        
                        if (bytesRead != length)
                        {
                            _logger?.LogError("ReadTextBlock: Only read {BytesRead} bytes but expected to read {Length} bytes", bytesRead, length);
                            throw new StorageFileFailedToReadException(filePath);
                        }
                        
                        return new string(buffer);
                    }
                }
            }
            catch (DirectoryNotFoundException ex)
            {
                _logger?.LogError(ex, "ReadTextBlock: Directory not found for file {FilePath}", filePath);
                throw new StorageFileNotFoundException(filePath);
            }
            catch (FileNotFoundException ex)
            {
                _logger?.LogError(ex, "ReadTextBlock: File not found at {FilePath}", filePath);
                throw new StorageFileNotFoundException(filePath);
            }
            catch (UnauthorizedAccessException ex)
            {
                _logger?.LogError(ex, "ReadTextBlock: Access denied to file {FilePath}", filePath);
                throw new StorageFileAccessDeniedException(filePath);
            }
            catch (IOException ex)
            {
                _logger?.LogError(ex, "ReadTextBlock: IO error reading file {FilePath}", filePath);
                throw new StorageFileFailedToReadException(filePath);
            }
        }

        public static string ReadAllText(string filePath)
        {
            // File.Exists runs only when a logger is set, because the null-conditional call skips
            // its argument evaluation; it only adds to the log message and does not guard the
            // read.
            _logger?.LogDebug("ReadAllText: Attempting to read entire file {FilePath} (File exists: {Exists})", filePath, File.Exists(filePath));
            try
            {
                string content = File.ReadAllText(filePath);
                _logger?.LogDebug("ReadAllText: Successfully read {Length} characters from {FilePath}", content.Length, filePath);
                return content;
            }
            catch (DirectoryNotFoundException ex)
            {
                _logger?.LogError(ex, "ReadAllText: Directory not found for file {FilePath}", filePath);
                throw new StorageFileNotFoundException(filePath);
            }
            catch (FileNotFoundException ex)
            {
                _logger?.LogError(ex, "ReadAllText: File not found at {FilePath}", filePath);
                throw new StorageFileNotFoundException(filePath);
            }
            catch (UnauthorizedAccessException ex)
            {
                _logger?.LogError(ex, "ReadAllText: Access denied to file {FilePath}", filePath);
                throw new StorageFileAccessDeniedException(filePath);
            }
            catch (IOException ex)
            {
                _logger?.LogError(ex, "ReadAllText: IO error reading file {FilePath}", filePath);
                throw new StorageFileFailedToReadException(filePath);
            }
        }

        public static void WriteAllText(string targetPath, string content)
        {
            // As in ReadAllText, the directory check runs only for logging and does not stop the
            // write; null content is logged as length 0.
            _logger?.LogDebug("WriteAllText: Attempting to write file {FilePath} ({Length} characters, Directory exists: {DirExists})", 
                targetPath, content?.Length ?? 0, Directory.Exists(Path.GetDirectoryName(targetPath)));
            try
            {
                // Creates the file or overwrites it. There is no FileNotFoundException catch here,
                // and a missing parent directory is reported as StorageFileNotFoundException.
                File.WriteAllText(targetPath, content);
                _logger?.LogDebug("WriteAllText: Successfully wrote {Length} characters to {FilePath}", content?.Length ?? 0, targetPath);
            }
            catch (DirectoryNotFoundException ex)
            {
                _logger?.LogError(ex, "WriteAllText: Directory not found for target file {FilePath}", targetPath);
                throw new StorageFileNotFoundException(targetPath);
            }
            catch (UnauthorizedAccessException ex)
            {
                _logger?.LogError(ex, "WriteAllText: Access denied writing to file {FilePath}", targetPath);
                throw new StorageFileAccessDeniedException(targetPath);
            }
            catch (IOException ex)
            {
                _logger?.LogError(ex, "WriteAllText: IO error writing to file {FilePath}", targetPath);
                throw new StorageFileFailedToWriteException(targetPath);
            }
        }

        #endregion
    }
}
