// Stand-in for MvvmCross: the IoC container (MvvmCross.IoC), written from the app's calls. Types, instances,
// lazy singletons and constructor injection; safe to use from several threads.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace MvvmCross.IoC
{
    /// <summary>
    /// The interface has no child containers and no callbacks on registration, unlike MvvmCross's
    /// IMvxIoCProvider, which offers both.
    /// </summary>
    public interface IMvxIoCProvider
    {
        bool CanResolve<T>() where T : class;
        bool CanResolve(Type type);
        T Resolve<T>() where T : class;
        object Resolve(Type type);
        bool TryResolve<T>(out T resolved) where T : class;
        bool TryResolve(Type type, out object resolved);

        /// <summary>Resolves a type registered as a singleton (instance or lazy); throws for anything else.</summary>
        T GetSingleton<T>() where T : class;
        object GetSingleton(Type type);

        /// <summary>Creates the type through its public constructor whose parameters can all be resolved,
        /// preferring the longest; optional parameters that cannot be resolved get their defaults.</summary>
        T IoCConstruct<T>() where T : class;
        object IoCConstruct(Type type);

        void RegisterType<TFrom, TTo>() where TFrom : class where TTo : class, TFrom;
        void RegisterType<TInterface>(Func<TInterface> constructor) where TInterface : class;
        void RegisterType(Type tFrom, Type tTo);
        void RegisterType(Type t, Func<object> constructor);

        void RegisterSingleton<TInterface>(TInterface theObject) where TInterface : class;
        /// <summary>Lazy singleton: the constructor runs on the first resolve, once.</summary>
        void RegisterSingleton<TInterface>(Func<TInterface> theConstructor) where TInterface : class;
        void RegisterSingleton(Type tInterface, object theObject);
        void RegisterSingleton(Type tInterface, Func<object> theConstructor);
    }

    public class MvxIoCResolveException : Exception
    {
        public MvxIoCResolveException(string message) : base(message) { }
        public MvxIoCResolveException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class MvxIoCProvider : IMvxIoCProvider
    {
        private static readonly object s_instanceLock = new object();
        private static MvxIoCProvider s_instance;

        /// <summary>The container behind Mvx.IoCProvider; null until Initialize.</summary>
        public static IMvxIoCProvider Instance => s_instance;

        /// <summary>Creates the shared container once (later calls return the same one). It registers
        /// itself as IMvxIoCProvider.</summary>
        public static IMvxIoCProvider Initialize()
        {
            // Initialize takes no options in this stub, unlike MvvmCross, whose Initialize accepts
            // IoC options.
            lock (s_instanceLock)
            {
                if (s_instance == null)
                    s_instance = new MvxIoCProvider();
                return s_instance;
            }
        }

        /// <summary>Drops the shared container, so a later Initialize starts empty (a fresh app start
        /// in the same process).</summary>
        public static void Reset()
        {
            lock (s_instanceLock)
                s_instance = null;
        }

        private sealed class Registration
        {
            private readonly Func<object> _factory;
            private readonly object _gate = new object();
            private object _instance;
            private volatile bool _created;
            private bool _constructing;

            public Registration(Func<object> factory, bool isSingleton)
            {
                _factory = factory;
                IsSingleton = isSingleton;
            }

            public Registration(object instance)
            {
                _instance = instance;
                _created = true;
                IsSingleton = true;
            }

            public bool IsSingleton { get; }

            public object Get(Type type)
            {
                if (!IsSingleton)
                    return _factory();
                if (_created)
                    return _instance;
                lock (_gate)
                {
                    if (_created)
                        return _instance;
                    // The lock is re-entrant, so a re-entry from the same thread is a cycle.
                    if (_constructing)
                        throw new MvxIoCResolveException($"Circular dependency while constructing the singleton {type.FullName}");
                    _constructing = true;
                    try
                    {
                        _instance = _factory();
                        _created = true;
                    }
                    finally
                    {
                        _constructing = false;
                    }
                    return _instance;
                }
            }
        }

        private readonly object _lock = new object();
        private readonly Dictionary<Type, Registration> _registrations = new Dictionary<Type, Registration>();
        private readonly Dictionary<Type, Type> _openGenerics = new Dictionary<Type, Type>();

        public MvxIoCProvider()
        {
            RegisterSingleton<IMvxIoCProvider>(this);
        }

        private Registration Find(Type type)
        {
            lock (_lock)
            {
                if (_registrations.TryGetValue(type, out var registration))
                    return registration;
                // An open generic registration (ILogger<> -> Logger<>) serves each closed type.
                if (type.IsGenericType && _openGenerics.TryGetValue(type.GetGenericTypeDefinition(), out var open))
                    return new Registration(() => IoCConstruct(open.MakeGenericType(type.GetGenericArguments())), isSingleton: false);
                return null;
            }
        }

        private void Add(Type type, Registration registration)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));
            lock (_lock)
                _registrations[type] = registration;
        }

        public bool CanResolve<T>() where T : class => CanResolve(typeof(T));

        public bool CanResolve(Type type) => Find(type) != null;

        public T Resolve<T>() where T : class => (T)Resolve(typeof(T));

        public object Resolve(Type type)
        {
            var registration = Find(type)
                ?? throw new MvxIoCResolveException($"Failed to resolve type {type.FullName}: it is not registered");
            return registration.Get(type);
        }

        public bool TryResolve<T>(out T resolved) where T : class
        {
            var ok = TryResolve(typeof(T), out var value);
            resolved = value as T;
            return ok && resolved != null;
        }

        public bool TryResolve(Type type, out object resolved)
        {
            var registration = Find(type);
            if (registration == null)
            {
                resolved = null;
                return false;
            }
            resolved = registration.Get(type);
            return true;
        }

        public T GetSingleton<T>() where T : class => (T)GetSingleton(typeof(T));

        public object GetSingleton(Type type)
        {
            var registration = Find(type);
            if (registration == null || !registration.IsSingleton)
                throw new MvxIoCResolveException($"Failed to find a singleton of type {type.FullName}");
            return registration.Get(type);
        }

        public T IoCConstruct<T>() where T : class => (T)IoCConstruct(typeof(T));

        public object IoCConstruct(Type type)
        {
            if (type.IsAbstract || type.IsInterface)
                throw new MvxIoCResolveException($"Cannot construct {type.FullName}: it is abstract");

            var constructors = type.GetConstructors(BindingFlags.Public | BindingFlags.Instance)
                .OrderByDescending(c => c.GetParameters().Length);
            var missing = new List<string>();
            foreach (var constructor in constructors)
            {
                var parameters = constructor.GetParameters();
                var unresolvable = parameters.FirstOrDefault(p => !CanResolve(p.ParameterType) && !p.IsOptional);
                if (unresolvable != null)
                {
                    missing.Add(unresolvable.ParameterType.Name);
                    continue;
                }

                var arguments = parameters.Select(p => CanResolve(p.ParameterType)
                    ? Resolve(p.ParameterType)
                    : DefaultFor(p)).ToArray();
                try
                {
                    return constructor.Invoke(arguments);
                }
                catch (TargetInvocationException ex) when (ex.InnerException != null)
                {
                    throw new MvxIoCResolveException($"Constructor of {type.FullName} failed: {ex.InnerException.Message}", ex.InnerException);
                }
            }

            throw new MvxIoCResolveException($"Failed to construct {type.FullName}: no public constructor whose parameters can all be resolved"
                + (missing.Count > 0 ? $" (missing {string.Join(", ", missing.Distinct())})" : ""));
        }

        private static object DefaultFor(ParameterInfo parameter)
        {
            if (parameter.HasDefaultValue && parameter.DefaultValue != null)
                return parameter.DefaultValue;
            return parameter.ParameterType.IsValueType ? Activator.CreateInstance(parameter.ParameterType) : null;
        }

        public void RegisterType<TFrom, TTo>() where TFrom : class where TTo : class, TFrom
            => RegisterType(typeof(TFrom), typeof(TTo));

        public void RegisterType<TInterface>(Func<TInterface> constructor) where TInterface : class
            => RegisterType(typeof(TInterface), () => constructor());

        public void RegisterType(Type tFrom, Type tTo)
        {
            if (tTo.IsGenericTypeDefinition)
            {
                lock (_lock)
                    _openGenerics[tFrom] = tTo;
                return;
            }
            RegisterType(tFrom, () => IoCConstruct(tTo));
        }

        public void RegisterType(Type t, Func<object> constructor) => Add(t, new Registration(constructor, isSingleton: false));

        public void RegisterSingleton<TInterface>(TInterface theObject) where TInterface : class
            => RegisterSingleton(typeof(TInterface), (object)theObject);

        public void RegisterSingleton<TInterface>(Func<TInterface> theConstructor) where TInterface : class
            => RegisterSingleton(typeof(TInterface), () => theConstructor());

        public void RegisterSingleton(Type tInterface, object theObject) => Add(tInterface, new Registration(theObject));

        public void RegisterSingleton(Type tInterface, Func<object> theConstructor)
            => Add(tInterface, new Registration(theConstructor, isSingleton: true));
    }

    public static class MvxIoCExtensions
    {
        /// <summary>Registers TType as the singleton for TInterface, built by constructor injection on
        /// the first resolve.</summary>
        public static void LazyConstructAndRegisterSingleton<TInterface, TType>(this IMvxIoCProvider ioc)
            where TInterface : class
            where TType : class, TInterface
            => ioc.RegisterSingleton<TInterface>(() => ioc.IoCConstruct<TType>());

        public static void LazyConstructAndRegisterSingleton<TInterface>(this IMvxIoCProvider ioc, Func<TInterface> constructor)
            where TInterface : class
            => ioc.RegisterSingleton(constructor);

        public static void ConstructAndRegisterSingleton<TInterface, TType>(this IMvxIoCProvider ioc)
            where TInterface : class
            where TType : class, TInterface
            => ioc.RegisterSingleton<TInterface>(ioc.IoCConstruct<TType>());
    }

    /// <summary>Kept for the linker file; the container injects through constructors only.</summary>
    public class MvxPropertyInjector
    {
        /// <summary>
        /// The injector has no methods in this stub, unlike MvvmCross, where it sets resolvable
        /// properties on objects the container creates.
        /// </summary>
        public MvxPropertyInjector()
        {
        }
    }
}
