using System.Threading.Tasks;

namespace Dratanor.ConnectionManager.Core.Managers
{
    public interface IConfigurationManager
    {
        Task Start();
        Task UnlockConfiguration();
        bool IsConfigurationUnlocked { get; }
        Task ActivateExternalLauncherConfiguration();
#if CORE_DUPLICATE // no caller and no implementation
        Task<bool> TryCopyAppFiles(string source, string destination);
#endif
        Task ProcessConfiguration();
        Task UnlockRepository(string id);
        Task ProcessGlobalSettings();
        Task DeleteSecretServer(string id);
        Task SelectUserDataLocation();
        Task SelectApplicationMode();
        Task DisableEncryptedMode();
        Task EnableEncryptedMode();
        Task LoadUserSettings();
    }
}
