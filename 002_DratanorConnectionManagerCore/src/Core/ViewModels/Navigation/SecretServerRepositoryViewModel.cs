/*
 * Holds the display data for one Secret Server repository in navigation. The properties are
 * auto-implemented and raise no PropertyChanged, so a bound view only sees values set before it
 * reads them.
 */
namespace Dratanor.ConnectionManager.Core.ViewModels.Navigation
{
    using MvvmCross.ViewModels;
    using Common.Interfaces;
    using Common.Models;
    using Dratanor.ConnectionManager.SecretServer.Constants;
    using Dratanor.ConnectionManager.SecretServer.Models;

    public class SecretServerRepositoryViewModel : MvxViewModel
    {
        public SecretServerRepositoryViewModel()
        {
        }

        public SecretServerRepository Repository { get; set; }

        public string Id { get; set; }

        public string Name { get; set; }

        public string Url { get; set; }

        public string PlatformUrl { get; set; }

        public string UserName { get; set; }

        public bool IsLocked { get; set; }
    }
}
