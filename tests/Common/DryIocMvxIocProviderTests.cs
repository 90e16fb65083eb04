using DryIoc;
using MvvmCross.IoC;
using Xunit;

namespace Dratanor.ConnectionManager.Tests.Common
{
    [Collection("Mvx.IoCProvider")]
    public class DryIocMvxIocProviderTests
    {
        public interface IClock
        {
        }

        public sealed class Clock : IClock
        {
        }

        public sealed class Scheduler
        {
            public Scheduler(IClock clock)
            {
                Clock = clock;
            }

            public IClock Clock { get; }
        }

        [Fact]
        public void ResolvesRegisteredSingletonAndConstructsTypesWithInjectedDependencies()
        {
            IMvxIoCProvider provider = new DryIocMvxIocProvider(new Container());
            var clock = new Clock();
            var registered = false;
            provider.CallbackWhenRegistered<IClock>(() => registered = true);

            provider.RegisterSingleton<IClock>(clock);

            Assert.True(registered);
            Assert.Same(clock, provider.GetSingleton<IClock>());
            Assert.Same(clock, provider.Resolve<IClock>());
            var scheduler = provider.IoCConstruct<Scheduler>();
            Assert.Same(clock, scheduler.Clock);
            Assert.NotSame(scheduler, provider.Create<Scheduler>());
        }

        [Fact]
        public void LazySingletonIsBuiltOnceAndTransientTypesAreNotSingletons()
        {
            var provider = new DryIocMvxIocProvider(new Container());
            var built = 0;
            provider.RegisterSingleton<IClock>(() => { built++; return new Clock(); });
            provider.RegisterType(typeof(Scheduler), typeof(Scheduler));

            Assert.Equal(0, built);
            Assert.Same(provider.Resolve<IClock>(), provider.GetSingleton<IClock>());
            Assert.Equal(1, built);
            Assert.True(provider.CanResolve<Scheduler>());
            Assert.Throws<ContainerException>(() => provider.GetSingleton<Scheduler>());
            Assert.False(provider.TryResolve(typeof(IDisposable), out var missing));
            Assert.Null(missing);
        }
    }
}
