/*
 * Adapts a DryIoc container to MvvmCross's IMvxIoCProvider so MvvmCross registration and
 * resolution go through DryIoc. Every register method replaces an earlier registration of the same
 * service type and then runs any callbacks queued for that type through CallbackWhenRegistered.
 * Resolution methods pass straight to the container; CanResolve and the TryResolve pair answer
 * from IsRegistered, so they report only explicit registrations. Child providers wrap a DryIoc
 * child container and start with an empty callback queue.
 */
using System;
using System.Collections.Generic;
using DryIoc;
using MvvmCross.Base;
using MvvmCross.Exceptions;
using MvvmCross.IoC;
using MvvmCross.Logging;

public class DryIocMvxIocProvider : MvxSingleton<IMvxIoCProvider>, IMvxIoCProvider
{
    private readonly IContainer _container;

    /// <summary>
    /// Pending callbacks per service type; each list is consumed and removed the first time that
    /// type is registered.
    /// </summary>
    private readonly Dictionary<Type, List<Action>> _callbackRegistry;

    public DryIocMvxIocProvider(IContainer container)
    {
        if (container == null)
            throw new ArgumentNullException(nameof(container));

        _container = container;

        _callbackRegistry = new Dictionary<Type, List<Action>>();
    }

    public void CallbackWhenRegistered<T>(Action action)
    {
        CallbackWhenRegistered(typeof(T), action);
    }

    /// <summary>
    /// Queues without checking the container, so a callback added after its type is registered
    /// waits for the next registration of that type.
    /// </summary>
    public void CallbackWhenRegistered(Type type, Action action)
    {
        if (!_callbackRegistry.TryGetValue(type, out var actions))
        {
            actions = new List<Action>();
            _callbackRegistry[type] = actions;
        }

        actions.Add(action);
    }

    /// <summary>
    /// Runs the queued callbacks in the order added, then drops the entry so they fire once.
    /// Example: A and B queued for IFoo, RegisterType(IFoo, Foo) runs A then B; a second
    /// registration of IFoo runs none.
    /// </summary>
    private void CheckAndInvokeCallbacks(Type typeRegistered)
    {
        if (_callbackRegistry.TryGetValue(typeRegistered, out var actions))
        {
            foreach (var action in actions)
            {
                action();
            }
            _callbackRegistry.Remove(typeRegistered);
        }
    }
    public bool CanResolve<T>()
        where T : class
    {
        return CanResolve(typeof(T));
    }

    public bool CanResolve(Type type)
    {
        if (type == null)
            throw new ArgumentNullException("type");

        return _container.IsRegistered(type);
    }

    public T Create<T>() where T : class
    {
        return (T)Create(typeof(T));
    }

    public object Create(Type type)
    {
        return Resolve(type);
    }

    /// <summary>
    /// The child gets its own empty callback registry, so callbacks queued on this provider do not
    /// fire for child registrations.
    /// </summary>
    public IMvxIoCProvider CreateChildContainer()
    {
        return new DryIocMvxIocProvider(_container.CreateChild());
    }

    public T GetSingleton<T>()
        where T : class
    {
        return (T)GetSingleton(typeof(T));
    }

    public object GetSingleton(Type type)
    {
        // Succeeds only for service registrations whose reuse is Reuse.Singleton; transient ones
        // fall to the exception below.
        if (_container.IsRegistered(type, factoryType: FactoryType.Service, condition: f => f.Reuse == Reuse.Singleton))
            return _container.Resolve(type);

        throw new ContainerException(Error.DependencyHasShorterReuseLifespan, "Cant get singleton as type " + type.Name + " is not registered as a singleton");
    }

    public void RegisterSingleton<TInterface>(TInterface theObject)
        where TInterface : class
    {
        RegisterSingleton(typeof(TInterface), theObject);
    }

    public void RegisterSingleton(Type tInterface, object theObject)
    {
        // RegisterInstance keeps the given object as is; any earlier registration for tInterface
        // is replaced.
        _container.RegisterInstance(tInterface, theObject, IfAlreadyRegistered.Replace);

        CheckAndInvokeCallbacks(tInterface);
    }

    public void RegisterSingleton<TInterface>(Func<TInterface> theConstructor)
        where TInterface : class
    {
        // Wraps the typed factory as Func<object> so both overloads share one registration path.
        RegisterSingleton(typeof(TInterface), () => theConstructor.Invoke());
    }

    public void RegisterSingleton(Type tInterface, Func<object> theConstructor)
    {
        // DryIoc's singleton reuse calls theConstructor on first resolve and keeps that object;
        // the resolver argument is ignored.
        _container.RegisterDelegate(tInterface, resolver => theConstructor(), Reuse.Singleton, null, IfAlreadyRegistered.Replace);

        CheckAndInvokeCallbacks(tInterface);
    }

    public void RegisterType<TInterface>(Func<TInterface> constructor) where TInterface : class
    {
        RegisterType(typeof(TInterface), () => constructor.Invoke());
    }

    public void RegisterType(Type t, Func<object> constructor)
    {
        // Transient reuse calls constructor on every resolve.
        _container.RegisterDelegate(t, resolver => constructor(), Reuse.Transient, null, IfAlreadyRegistered.Replace);

        CheckAndInvokeCallbacks(t);
    }

    public void RegisterType(Type tFrom, Type tTo)
    {
        _container.Register(tFrom, tTo, ifAlreadyRegistered: IfAlreadyRegistered.Replace);

        CheckAndInvokeCallbacks(tFrom);
    }

    public T Resolve<T>()
        where T : class
    {
        return _container.Resolve<T>();
    }

    public object Resolve(Type type)
    {
        var resolved = _container.Resolve(type);

        return resolved;
    }

    /// <summary>
    /// Only registration is checked first; errors thrown while building the object still come out
    /// of Resolve.
    /// </summary>
    public bool TryResolve<T>(out T resolved)
        where T : class
    {
        if (CanResolve<T>())
        {
            resolved = Resolve<T>();
            return true;
        }

        resolved = null;
        return false;
    }

    public bool TryResolve(Type type, out object resolved)
    {
        if (CanResolve(type))
        {
            resolved = Resolve(type);
            return true;
        }

        resolved = null;
        return false;
    }

    void IMvxIoCProvider.RegisterType<TFrom, TTo>()
    {
        RegisterType(typeof(TFrom), typeof(TTo));
    }

    public T IoCConstruct<T>()
        where T : class
    {
        return (T)IoCConstruct(typeof(T));
    }

    public T IoCConstruct<T>(IDictionary<string, object> arguments)
        where T : class
    {
        throw new NotImplementedException();
    }

    public T IoCConstruct<T>(object arguments)
        where T : class
    {
        throw new NotImplementedException();
    }

    public T IoCConstruct<T>(params object[] arguments)
        where T : class
    {
        throw new NotImplementedException();
    }

    public object IoCConstruct(Type type)
    {
        // Desktop library gives you ability to call this to create unregistered classes without registering them. 
        // This is a method in the DryIoc adapter that attempts to behave the same way.
        if (!_container.IsRegistered(type))
        {
            // Registering the type as its own implementation also fires any callbacks queued for
            // it.
            RegisterType(type, type);
        }

        return Resolve(type);
    }

    public object IoCConstruct(Type type, IDictionary<string, object> arguments)
    {
        throw new NotImplementedException();
    }

    public object IoCConstruct(Type type, object arguments)
    {
        throw new NotImplementedException();
    }

    public object IoCConstruct(Type type, params object[] arguments)
    {
        throw new NotImplementedException();
    }
}
