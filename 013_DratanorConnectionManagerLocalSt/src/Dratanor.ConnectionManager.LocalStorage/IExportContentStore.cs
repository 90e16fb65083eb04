/*
 * Contract for asynchronously writing ExportContent to a named file and reading it back.
 */
using System.Threading.Tasks;
using Dratanor.ConnectionManager.LocalStorage.Models;

namespace LocalStorageServices
{
    internal interface IExportContentStore
    {
        Task SaveExportAsync(ExportContent exportContent, string fileName);
        Task<ExportContent> LoadExportAsync(string fileName);
    }
}
