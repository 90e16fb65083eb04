/*
 * Contract for granting full access rights on a given file path.
 */
namespace Dratanor.ConnectionManager.Common.Interfaces
{
    public interface IFileAccessManager
    {
        void GrantFullFileAccess(string filePath);
    }
}
