// Stand-in for DryIoc (IoC container): the registration and resolution API as the project calls it
// (reuse, service keys, delegates, instances, initializers, Made.Of, IfAlreadyRegistered, IfUnresolved, scopes).
using System;

namespace DryIoc
{
    public interface IResolver
    {
        object Resolve(Type serviceType, IfUnresolved ifUnresolved = IfUnresolved.Throw);

        object Resolve(Type serviceType, object serviceKey, IfUnresolved ifUnresolved = IfUnresolved.Throw);
    }

    public interface IResolverContext : IResolver, IDisposable
    {
        IResolverContext OpenScope(object name = null, bool trackInParent = false);
    }

    public interface IRegistrator
    {
        void Register(Type serviceType, Type implementationType, IReuse reuse = null, Made made = null,
            Setup setup = null, IfAlreadyRegistered? ifAlreadyRegistered = null, object serviceKey = null);

        void RegisterDelegate(Type serviceType, Func<IResolverContext, object> factoryDelegate, IReuse reuse = null,
            Setup setup = null, IfAlreadyRegistered? ifAlreadyRegistered = null, object serviceKey = null);

        void RegisterInstance(Type serviceType, object instance, IfAlreadyRegistered? ifAlreadyRegistered = null,
            bool preventDisposal = false, bool weaklyReferenced = false, object serviceKey = null);

        void RegisterInitializer<TTarget>(Action<TTarget, IResolverContext> initialize);

        bool IsRegistered(Type serviceType, object serviceKey = null, FactoryType factoryType = FactoryType.Service,
            Func<Factory, bool> condition = null);
    }

    public interface IContainer : IRegistrator, IResolverContext
    {
        IContainer CreateChild();
    }

    /// <summary>Lifetime of a registered service.</summary>
    public interface IReuse
    {
    }

    public static class Reuse
    {
        public static readonly IReuse Transient = new ReuseKind("Transient");
        public static readonly IReuse Singleton = new ReuseKind("Singleton");
        public static readonly IReuse Scoped = new ReuseKind("Scoped");
        public static readonly IReuse ScopedOrSingleton = new ReuseKind("ScopedOrSingleton");

        private sealed class ReuseKind : IReuse
        {
            private readonly string _name;
            public ReuseKind(string name) { _name = name; }
            public override string ToString() => _name;
        }
    }

    public enum IfAlreadyRegistered
    {
        AppendNotKeyed,
        Replace
    }

    public enum IfUnresolved
    {
        Throw,
        ReturnDefault
    }

    public enum FactoryType
    {
        Service
    }

    /// <summary>Extra registration options; the project passes none.</summary>
    public sealed class Setup
    {
        private Setup() { }
    }

    /// <summary>Picks the constructor to use.</summary>
    public delegate System.Reflection.ConstructorInfo FactoryMethodSelector(Type implementationType, Func<Type, bool> isResolvable);

    public static class FactoryMethod
    {
        /// <summary>The public constructor whose parameters can all be resolved, the one with most parameters first.</summary>
        public static readonly FactoryMethodSelector ConstructorWithResolvableArguments = Constructors.MostResolvable;
    }

    public sealed class Made
    {
        private Made(FactoryMethodSelector factoryMethod) { FactoryMethod = factoryMethod; }

        public FactoryMethodSelector FactoryMethod { get; }

        public static Made Of(FactoryMethodSelector factoryMethod) => new Made(factoryMethod);
    }

    /// <summary>One registration: what is built, how and for how long.</summary>
    public sealed class Factory
    {
        internal Factory(Type serviceType, object serviceKey, IReuse reuse, Type implementationType, Made made, Func<IResolverContext, object> factoryDelegate)
        {
            ServiceType = serviceType;
            ServiceKey = serviceKey;
            Reuse = reuse ?? DryIoc.Reuse.Transient;
            ImplementationType = implementationType;
            Made = made;
            FactoryDelegate = factoryDelegate;
        }

        public Type ServiceType { get; }
        public object ServiceKey { get; }
        public IReuse Reuse { get; }
        public Type ImplementationType { get; }
        internal Made Made { get; }
        internal Func<IResolverContext, object> FactoryDelegate { get; }
    }

    public static class Error
    {
        public const int UnableToResolveUnknownService = 1;
        public const int ExpectedSingleDefaultFactory = 2;
        public const int RecursiveDependencyDetected = 3;
        public const int NoCurrentScope = 4;
        public const int UnableToSelectConstructor = 5;
        public const int DuplicateServiceKey = 6;
        public const int DependencyHasShorterReuseLifespan = 7;
        public const int RegisteredImplementationNotAssignable = 8;
    }

    public class ContainerException : InvalidOperationException
    {
        public ContainerException(int error, string message, Exception innerException = null)
            : base(message, innerException)
        {
            Error = error;
        }

        public int Error { get; }
    }

    public sealed class Rules
    {
        public static readonly Rules Default = new Rules(false);

        private Rules(bool trackingDisposableTransients) { TrackingDisposableTransients = trackingDisposableTransients; }

        public bool TrackingDisposableTransients { get; }

        /// <summary>Disposable transients are disposed with the scope (or container) that resolved them.</summary>
        public Rules WithTrackingDisposableTransients() => new Rules(true);
    }
}
