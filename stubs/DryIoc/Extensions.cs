// Stand-in for DryIoc (IoC container): the generic and static helper forms of registration and resolution
// that the project calls (Register<TService, TImplementation>, RegisterDelegate<T>, Resolve<T>, ResolverContext.OpenScope).
using System;

namespace DryIoc
{
    public static class Registrator
    {
        public static void Register<TService, TImplementation>(this IRegistrator registrator, IReuse reuse = null,
            Made made = null, Setup setup = null, IfAlreadyRegistered? ifAlreadyRegistered = null, object serviceKey = null)
            where TImplementation : TService
        {
            registrator.Register(typeof(TService), typeof(TImplementation), reuse, made, setup, ifAlreadyRegistered, serviceKey);
        }

        public static void Register<TImplementation>(this IRegistrator registrator, IReuse reuse = null,
            Made made = null, Setup setup = null, IfAlreadyRegistered? ifAlreadyRegistered = null, object serviceKey = null)
        {
            registrator.Register(typeof(TImplementation), typeof(TImplementation), reuse, made, setup, ifAlreadyRegistered, serviceKey);
        }

        public static void RegisterDelegate<TService>(this IRegistrator registrator, Func<IResolverContext, TService> factoryDelegate,
            IReuse reuse = null, Setup setup = null, IfAlreadyRegistered? ifAlreadyRegistered = null, object serviceKey = null)
        {
            registrator.RegisterDelegate(typeof(TService), r => factoryDelegate(r), reuse, setup, ifAlreadyRegistered, serviceKey);
        }
    }

    public static class Resolver
    {
        public static TService Resolve<TService>(this IResolver resolver, IfUnresolved ifUnresolved = IfUnresolved.Throw)
        {
            return (TService)resolver.Resolve(typeof(TService), ifUnresolved);
        }

        public static TService Resolve<TService>(this IResolver resolver, object serviceKey, IfUnresolved ifUnresolved = IfUnresolved.Throw)
        {
            return (TService)resolver.Resolve(typeof(TService), serviceKey, ifUnresolved);
        }
    }

    public static class ResolverContext
    {
        public static IResolverContext OpenScope(IResolverContext resolverContext, object name = null, bool trackInParent = false)
        {
            return resolverContext.OpenScope(name, trackInParent);
        }
    }

    public static class ReflectionTools
    {
        public static Type GetGenericDefinitionOrNull(this Type type)
        {
            return type != null && type.IsGenericType ? type.GetGenericTypeDefinition() : null;
        }
    }
}
