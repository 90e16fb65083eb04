using Dratanor.ConnectionManager.Core.ViewModels;
using Xunit;

namespace Dratanor.ConnectionManager.Tests.Core
{
    [Collection("Mvx.IoCProvider")]
    public class StartTests
    {
        [Fact]
        public async Task StartReachesMainViewModelWithMasterAndDetail()
        {
            using var host = await HostPlatform.StartAsync();

            var main = await host.Views.WaitFor<MainViewModel>();
            await host.Views.WaitFor<MasterViewModel>();
            await host.Views.WaitFor<RepositoriesViewModel>();
            await host.Views.WaitFor<DetailViewModel>();

            Assert.Same(main, host.Views.Shown[0]);
            Assert.False(main.IsAppInLockedMode);
            Assert.Equal("false", host.Settings.AutoReauthenticate);
        }
    }
}
