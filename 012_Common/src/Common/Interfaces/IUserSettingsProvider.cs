/*
 * Contract exposing the current and default user settings and saving new settings asynchronously.
 */
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Models;

namespace Dratanor.ConnectionManager.Common.Interfaces
{
    public interface IUserSettingsProvider
    {
        UserSettings UserSettings { get; }
        Task SaveUserSettings(UserSettings settings);

        UserSettings DefaultUserSettings { get; }
    }
}
