/*
 * Holds the current local storage version as an internal string constant.
 */
namespace Dratanor.ConnectionManager.LocalStorage.Models
{
    internal static class LocalStorageVersion
    {
        public const string CurrentVersion = "3.3";
    }
}
