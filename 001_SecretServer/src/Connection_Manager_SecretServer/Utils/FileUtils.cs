/*
 * Async helpers that write a byte array to a file, replacing any existing content, and delete a
 * file if it exists.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace Dratanor.ConnectionManager.SecretServer.Utils
{
    public static class FileUtils
    {
        public static async Task WriteBytesToFileAsync(string filePath, byte[] data)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentException("File path cannot be null or empty");
            }

            if (data == null || data.Length == 0)
            {
                throw new ArgumentException("Data cannot be null or empty", nameof(data));
            }

            // FileMode.Create truncates an existing file, FileShare.None blocks other opens during
            // the write, and true requests asynchronous I/O.
            using (var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None, 4096, true))
            {
                await fileStream.WriteAsync(data, 0, data.Length).ConfigureAwait(false);
            }
        }

        public static async Task DeleteFileAsync(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentException("File path cannot be null or empty");
            }

            // File.Delete has no async form, so it runs on the thread pool; a missing file is
            // skipped without error.
            await Task.Run(() =>
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }).ConfigureAwait(false);
        }
    }
}
