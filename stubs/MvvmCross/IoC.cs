// Stand-in for MvvmCross (core, IoC): Mvx.IoCProvider, the IMvxIoCProvider contract that 012's DryIocMvxIocProvider
// implements, MvxSingleton, the IoC helper extensions and the MvvmCross exceptions, as the project calls them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MvvmCross.Base;
using MvvmCross.IoC;

namespace MvvmCross
{
    public static class Mvx
    {
        /// <summary>The IoC provider created last (set by the MvxSingleton constructor).</summary>
        public static IMvxIoCProvider IoCProvider => MvxSingleton<IMvxIoCProvider>.Instance;
    }
}

namespace MvvmCross.Base
{
    public abstract class MvxSingleton<TInterface> : IDisposable
        where TInterface : class
    {
        public static TInterface Instance { get; private set; }

        protected MvxSingleton()
        {
            Instance = this as TInterface;
        }

        public void Dispose()
        {
            if (ReferenceEquals(Instance, this))
                Instance = null;
        }
    }
}

namespace MvvmCross.Exceptions
{
    public class MvxException : Exception
    {
        public MvxException()
        {
        }

        public MvxException(string message)
            : base(message)
        {
        }

        public MvxException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}

namespace MvvmCross
{
    /// <summary>In namespace MvvmCross, where the project's only caller (with just <c>using MvvmCross;</c>) looks for it.</summary>
    public class MvxIoCResolveException : Exceptions.MvxException
    {
        public MvxIoCResolveException(string message)
            : base(message)
        {
        }
    }
}

namespace MvvmCross.IoC
{
    public interface IMvxIoCProvider
    {
        bool CanResolve<T>() where T : class;
        bool CanResolve(Type type);

        T Resolve<T>() where T : class;
        object Resolve(Type type);
        bool TryResolve<T>(out T resolved) where T : class;
        bool TryResolve(Type type, out object resolved);

        T Create<T>() where T : class;
        object Create(Type type);

        T GetSingleton<T>() where T : class;
        object GetSingleton(Type type);

        void RegisterType<TFrom, TTo>() where TFrom : class where TTo : class, TFrom;
        void RegisterType<TInterface>(Func<TInterface> constructor) where TInterface : class;
        void RegisterType(Type t, Func<object> constructor);
        void RegisterType(Type tFrom, Type tTo);

        void RegisterSingleton<TInterface>(TInterface theObject) where TInterface : class;
        void RegisterSingleton(Type tInterface, object theObject);
        void RegisterSingleton<TInterface>(Func<TInterface> theConstructor) where TInterface : class;
        void RegisterSingleton(Type tInterface, Func<object> theConstructor);

        T IoCConstruct<T>() where T : class;
        T IoCConstruct<T>(IDictionary<string, object> arguments) where T : class;
        T IoCConstruct<T>(object arguments) where T : class;
        T IoCConstruct<T>(params object[] arguments) where T : class;
        object IoCConstruct(Type type);
        object IoCConstruct(Type type, IDictionary<string, object> arguments);
        object IoCConstruct(Type type, object arguments);
        object IoCConstruct(Type type, params object[] arguments);

        void CallbackWhenRegistered<T>(Action action);
        void CallbackWhenRegistered(Type type, Action action);

        IMvxIoCProvider CreateChildContainer();
    }

    public static class MvxIoCExtensions
    {
        /// <summary>Builds TType with its dependencies and registers it as the singleton of TInterface.</summary>
        public static TInterface ConstructAndRegisterSingleton<TInterface, TType>(this IMvxIoCProvider ioc)
            where TInterface : class
            where TType : class, TInterface
        {
            var instance = ioc.IoCConstruct<TType>();
            ioc.RegisterSingleton<TInterface>(instance);
            return instance;
        }

        /// <summary>The types of the assembly that can be built: public or not, concrete, with a public constructor.</summary>
        public static IEnumerable<Type> CreatableTypes(this Assembly assembly)
        {
            return assembly.GetTypes()
                .Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters)
                .Where(t => t.GetConstructors(BindingFlags.Instance | BindingFlags.Public).Any());
        }
    }
}
