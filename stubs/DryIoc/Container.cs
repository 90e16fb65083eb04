// Stand-in for DryIoc (IoC container): the container itself. Registrations may be added at any time, also after
// resolution started; services are built by constructor injection (the public constructor with most resolvable
// parameters), by a registered delegate or from an instance, and kept per reuse: transient, singleton, scoped,
// scoped-or-singleton. Func<T> parameters resolve T when called; open generic registrations are closed on demand.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DryIoc
{
    public sealed class Container : IContainer
    {
        private readonly Registry _registry;
        private readonly Scope _singletons;
        private readonly Scope _scope;
        private readonly Rules _rules;
        private readonly Container _root;
        private bool _isChild;

        public Container(Func<Rules, Rules> configure = null)
            : this(new Registry(null), new Scope(), null, configure == null ? Rules.Default : configure(Rules.Default), null)
        {
        }

        private Container(Registry registry, Scope singletons, Scope scope, Rules rules, Container root)
        {
            _registry = registry;
            _singletons = singletons;
            _scope = scope;
            _rules = rules;
            _root = root ?? this;
        }

        // ---- registration ----

        public void Register(Type serviceType, Type implementationType, IReuse reuse = null, Made made = null,
            Setup setup = null, IfAlreadyRegistered? ifAlreadyRegistered = null, object serviceKey = null)
        {
            if (implementationType.IsAbstract || implementationType.IsInterface)
                throw new ContainerException(Error.UnableToSelectConstructor, $"Unable to register abstract {implementationType} as {serviceType}");
            if (!implementationType.IsGenericTypeDefinition && !serviceType.IsAssignableFrom(implementationType))
                throw new ContainerException(Error.RegisteredImplementationNotAssignable, $"{implementationType} is not assignable to {serviceType}");
            if (serviceType.IsGenericType && serviceType.ContainsGenericParameters)
                serviceType = serviceType.GetGenericTypeDefinition();
            _registry.Add(new Factory(serviceType, serviceKey, reuse, implementationType, made, null), ifAlreadyRegistered);
        }

        public void RegisterDelegate(Type serviceType, Func<IResolverContext, object> factoryDelegate, IReuse reuse = null,
            Setup setup = null, IfAlreadyRegistered? ifAlreadyRegistered = null, object serviceKey = null)
        {
            _registry.Add(new Factory(serviceType, serviceKey, reuse, null, null, factoryDelegate), ifAlreadyRegistered);
        }

        public void RegisterInstance(Type serviceType, object instance, IfAlreadyRegistered? ifAlreadyRegistered = null,
            bool preventDisposal = false, bool weaklyReferenced = false, object serviceKey = null)
        {
            var factory = new Factory(serviceType, serviceKey, Reuse.Singleton, instance?.GetType(), null, _ => instance);
            _registry.Add(factory, ifAlreadyRegistered);
            _singletons.Put(factory, instance, !preventDisposal);
        }

        public void RegisterInitializer<TTarget>(Action<TTarget, IResolverContext> initialize)
        {
            _registry.AddInitializer(typeof(TTarget), (service, context) => initialize((TTarget)service, context));
        }

        public bool IsRegistered(Type serviceType, object serviceKey = null, FactoryType factoryType = FactoryType.Service,
            Func<Factory, bool> condition = null)
        {
            var factories = _registry.Find(serviceType);
            return factories.Any(f => Equals(f.ServiceKey, serviceKey) && (condition == null || condition(f)));
        }

        public IContainer CreateChild()
        {
            return new Container(new Registry(_registry), _singletons, null, _rules, null) { _isChild = true };
        }

        // ---- resolution ----

        public object Resolve(Type serviceType, IfUnresolved ifUnresolved = IfUnresolved.Throw)
        {
            return Resolve(serviceType, null, ifUnresolved);
        }

        public object Resolve(Type serviceType, object serviceKey, IfUnresolved ifUnresolved = IfUnresolved.Throw)
        {
            return Resolve(serviceType, serviceKey, ifUnresolved, new Stack<Factory>());
        }

        public IResolverContext OpenScope(object name = null, bool trackInParent = false)
        {
            var scope = new Scope();
            if (trackInParent)
                (_scope ?? _singletons).Track(scope);
            return new Container(_registry, _singletons, scope, _rules, _root);
        }

        public void Dispose()
        {
            if (_scope != null)
                _scope.Dispose();
            else if (_root == this && !_isChild)
                _singletons.Dispose();
        }

        private object Resolve(Type serviceType, object serviceKey, IfUnresolved ifUnresolved, Stack<Factory> path)
        {
            var factory = FindFactory(serviceType, serviceKey);
            if (factory == null)
            {
                if (serviceKey == null && TryResolveWrapper(serviceType, out var wrapped))
                    return wrapped;
                if (ifUnresolved == IfUnresolved.ReturnDefault)
                    return serviceType.IsValueType ? Activator.CreateInstance(serviceType) : null;
                throw new ContainerException(Error.UnableToResolveUnknownService,
                    $"Unable to resolve {serviceType}" + (serviceKey == null ? "" : $" with key '{serviceKey}'") + ": it is not registered");
            }

            if (path.Contains(factory))
                throw new ContainerException(Error.RecursiveDependencyDetected,
                    $"Recursive dependency detected when resolving {serviceType}: " + string.Join(" <- ", path.Select(f => f.ServiceType.Name)));

            path.Push(factory);
            try
            {
                return GetOrCreate(factory, serviceType, path);
            }
            finally
            {
                path.Pop();
            }
        }

        private object GetOrCreate(Factory factory, Type serviceType, Stack<Factory> path)
        {
            // an open-generic registration keeps one instance per closed service type
            var key = factory.ImplementationType?.IsGenericTypeDefinition == true ? (object)(factory, serviceType) : factory;
            if (factory.Reuse == Reuse.Singleton || (factory.Reuse == Reuse.ScopedOrSingleton && _scope == null))
                return _singletons.GetOrAdd(key, () => _root.Create(factory, serviceType, path));

            if (factory.Reuse == Reuse.Scoped || factory.Reuse == Reuse.ScopedOrSingleton)
            {
                if (_scope == null)
                    throw new ContainerException(Error.NoCurrentScope, $"Unable to resolve scoped {serviceType}: no scope is open");
                return _scope.GetOrAdd(key, () => Create(factory, serviceType, path));
            }

            var instance = Create(factory, serviceType, path);
            if (_rules.TrackingDisposableTransients && instance is IDisposable)
                (_scope ?? _singletons).Track(instance);
            return instance;
        }

        private object Create(Factory factory, Type serviceType, Stack<Factory> path)
        {
            object instance;
            if (factory.FactoryDelegate != null)
            {
                instance = factory.FactoryDelegate(this);
            }
            else
            {
                var implementationType = factory.ImplementationType;
                if (implementationType.IsGenericTypeDefinition)
                    implementationType = implementationType.MakeGenericType(serviceType.GetGenericArguments());

                var selector = factory.Made?.FactoryMethod ?? FactoryMethod.ConstructorWithResolvableArguments;
                var constructor = selector(implementationType, CanResolve)
                    ?? throw new ContainerException(Error.UnableToSelectConstructor,
                        $"Unable to select a constructor of {implementationType} with all parameters resolvable; unresolved: " +
                            string.Join(", ", implementationType.GetConstructors().SelectMany(c => c.GetParameters())
                                .Where(p => !p.HasDefaultValue && !CanResolve(p.ParameterType)).Select(p => p.ParameterType.Name).Distinct()));

                var arguments = constructor.GetParameters()
                    .Select(p => ResolveParameter(p, path))
                    .ToArray();
                try
                {
                    instance = constructor.Invoke(arguments);
                }
                catch (TargetInvocationException ex) when (ex.InnerException != null)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                    throw;
                }
            }

            foreach (var initializer in _registry.FindInitializers(serviceType))
                initializer(instance, this);

            return instance;
        }

        private object ResolveParameter(ParameterInfo parameter, Stack<Factory> path)
        {
            if (!CanResolve(parameter.ParameterType) && parameter.HasDefaultValue)
                return parameter.DefaultValue;
            return Resolve(parameter.ParameterType, null, IfUnresolved.Throw, path);
        }

        private bool CanResolve(Type type)
        {
            if (FindFactory(type, null) != null || IsContextType(type))
                return true;
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Func<>) && CanResolve(type.GetGenericArguments()[0]);
        }

        private static bool IsContextType(Type type)
        {
            return type == typeof(IResolverContext) || type == typeof(IResolver) || type == typeof(IContainer) || type == typeof(IRegistrator);
        }

        private Factory FindFactory(Type serviceType, object serviceKey)
        {
            var factories = _registry.Find(serviceType).Where(f => Equals(f.ServiceKey, serviceKey)).ToList();
            if (factories.Count > 1)
                throw new ContainerException(Error.ExpectedSingleDefaultFactory,
                    $"Expecting a single registration of {serviceType} but found {factories.Count}");
            return factories.FirstOrDefault();
        }

        private bool TryResolveWrapper(Type serviceType, out object wrapped)
        {
            wrapped = null;
            if (IsContextType(serviceType) && serviceType.IsInstanceOfType(this))
            {
                wrapped = this;
                return true;
            }

            if (serviceType.IsGenericType && serviceType.GetGenericTypeDefinition() == typeof(Func<>))
            {
                var create = typeof(Container).GetMethod(nameof(CreateFunc), BindingFlags.NonPublic | BindingFlags.Instance)
                    .MakeGenericMethod(serviceType.GetGenericArguments()[0]);
                wrapped = create.Invoke(this, null);
                return true;
            }

            return false;
        }

        private Func<T> CreateFunc<T>() => () => (T)Resolve(typeof(T));

        // ---- registrations, shared by a container and its scopes; a child starts from a copy ----

        private sealed class Registry
        {
            private readonly object _sync = new object();
            private readonly List<Factory> _factories;
            private readonly List<KeyValuePair<Type, Action<object, IResolverContext>>> _initializers;

            public Registry(Registry copyFrom)
            {
                lock (copyFrom?._sync ?? _sync)
                {
                    _factories = copyFrom == null ? new List<Factory>() : new List<Factory>(copyFrom._factories);
                    _initializers = copyFrom == null
                        ? new List<KeyValuePair<Type, Action<object, IResolverContext>>>()
                        : new List<KeyValuePair<Type, Action<object, IResolverContext>>>(copyFrom._initializers);
                }
            }

            public void Add(Factory factory, IfAlreadyRegistered? ifAlreadyRegistered)
            {
                lock (_sync)
                {
                    var existing = _factories.Where(f => f.ServiceType == factory.ServiceType && Equals(f.ServiceKey, factory.ServiceKey)).ToList();
                    if (ifAlreadyRegistered == IfAlreadyRegistered.Replace)
                        _factories.RemoveAll(existing.Contains);
                    else if (existing.Count > 0 && factory.ServiceKey != null)
                        throw new ContainerException(Error.DuplicateServiceKey,
                            $"{factory.ServiceType} is already registered with key '{factory.ServiceKey}'");
                    _factories.Add(factory);
                }
            }

            public void AddInitializer(Type target, Action<object, IResolverContext> initializer)
            {
                lock (_sync)
                    _initializers.Add(new KeyValuePair<Type, Action<object, IResolverContext>>(target, initializer));
            }

            public List<Factory> Find(Type serviceType)
            {
                lock (_sync)
                {
                    var found = _factories.Where(f => f.ServiceType == serviceType).ToList();
                    if (found.Count == 0 && serviceType.IsGenericType && !serviceType.IsGenericTypeDefinition)
                    {
                        var definition = serviceType.GetGenericTypeDefinition();
                        found = _factories.Where(f => f.ServiceType == definition).ToList();
                    }
                    return found;
                }
            }

            public List<Action<object, IResolverContext>> FindInitializers(Type serviceType)
            {
                lock (_sync)
                    return _initializers.Where(i => i.Key.IsAssignableFrom(serviceType)).Select(i => i.Value).ToList();
            }
        }

        // ---- kept instances: the singletons of a container, or those of one open scope ----

        private sealed class Scope : IDisposable
        {
            private readonly object _sync = new object();
            private readonly Dictionary<object, object> _items = new Dictionary<object, object>();
            private readonly Dictionary<object, object> _gates = new Dictionary<object, object>();
            private readonly List<IDisposable> _disposables = new List<IDisposable>();
            private bool _disposed;

            public object GetOrAdd(object factory, Func<object> create)
            {
                object gate;
                lock (_sync)
                {
                    if (_disposed)
                        throw new ContainerException(Error.NoCurrentScope, "The scope is disposed");
                    if (_items.TryGetValue(factory, out var existing))
                        return existing;
                    if (!_gates.TryGetValue(factory, out gate))
                        _gates[factory] = gate = new object();
                }

                lock (gate)
                {
                    lock (_sync)
                        if (_items.TryGetValue(factory, out var existing))
                            return existing;
                    var created = create();
                    Put(factory, created, true);
                    return created;
                }
            }

            public void Put(object factory, object instance, bool track)
            {
                lock (_sync)
                    _items[factory] = instance;
                if (track)
                    Track(instance);
            }

            public void Track(object instance)
            {
                if (instance is IDisposable disposable)
                    lock (_sync)
                        if (!_disposables.Contains(disposable))
                            _disposables.Add(disposable);
            }

            public void Dispose()
            {
                List<IDisposable> toDispose;
                lock (_sync)
                {
                    if (_disposed)
                        return;
                    _disposed = true;
                    toDispose = new List<IDisposable>(_disposables);
                    toDispose.Reverse();
                    _disposables.Clear();
                    _items.Clear();
                }
                foreach (var disposable in toDispose)
                    disposable.Dispose();
            }
        }
    }

    internal static class Constructors
    {
        public static ConstructorInfo MostResolvable(Type implementationType, Func<Type, bool> isResolvable)
        {
            return implementationType.GetConstructors()
                .Where(c => c.GetParameters().All(p => isResolvable(p.ParameterType) || p.HasDefaultValue))
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault();
        }
    }
}
