// Stand-in for MvvmCross: the IoC container (registrations, constructor injection, lazy singletons)
// and the CreatableTypes().EndingWith().AsInterfaces().RegisterAsLazySingleton() chain.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MvvmCross.IoC
{
    public interface IMvxIoCProvider
    {
        T Resolve<T>() where T : class;
        object Resolve(Type type);
        bool TryResolve<T>(out T resolved) where T : class;
        bool TryResolve(Type type, out object resolved);
        T IoCConstruct<T>() where T : class;
        object IoCConstruct(Type type);
        void RegisterType<TInterface>(Func<TInterface> constructor) where TInterface : class;
        void RegisterType<TInterface, TType>() where TInterface : class where TType : class, TInterface;
        void RegisterType(Type type, Func<object> constructor);
        void RegisterSingleton<TInterface>(TInterface instance) where TInterface : class;
        void RegisterSingleton<TInterface>(Func<TInterface> constructor) where TInterface : class;
        TType ConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface;
        void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface;
    }

    // Each registered type maps to a factory; singletons are factories that build once.
    // Resolve of an unregistered concrete class constructs it; constructor parameters are taken
    // only from registrations (or their default values), using the greediest public constructor that fits.
    public class MvxIoCProvider : IMvxIoCProvider
    {
        [ThreadStatic] private static HashSet<Type> building;
        private readonly object gate = new object();
        private readonly Dictionary<Type, Func<object>> factories = new Dictionary<Type, Func<object>>();

        public T Resolve<T>() where T : class => (T)Resolve(typeof(T));

        /// <summary>
        /// A failed resolve throws InvalidOperationException in this stub, where MvvmCross throws
        /// its own MvxIoCResolveException.
        /// </summary>
        public object Resolve(Type type) =>
            TryResolve(type, out var resolved) ? resolved : throw new InvalidOperationException($"MvxIoCProvider: nothing is registered for {type.FullName} and it cannot be constructed.");

        public bool TryResolve<T>(out T resolved) where T : class
        {
            var found = TryResolve(typeof(T), out var value);
            resolved = found ? (T)value : null;
            return found;
        }

        public bool TryResolve(Type type, out object resolved)
        {
            var factory = Factory(type);
            if (factory != null)
            {
                resolved = factory();
                return true;
            }
            return TryConstruct(type, out resolved);
        }

        public T IoCConstruct<T>() where T : class => (T)IoCConstruct(typeof(T));

        public object IoCConstruct(Type type) =>
            TryConstruct(type, out var built) ? built : throw new InvalidOperationException($"MvxIoCProvider: no public constructor of {type.FullName} can be satisfied (or it depends on itself).");

        public void RegisterType<TInterface>(Func<TInterface> constructor) where TInterface : class => RegisterType(typeof(TInterface), () => constructor());

        public void RegisterType<TInterface, TType>() where TInterface : class where TType : class, TInterface => RegisterType(typeof(TInterface), () => IoCConstruct(typeof(TType)));

        public void RegisterType(Type type, Func<object> constructor)
        {
            if (constructor == null) throw new ArgumentNullException(nameof(constructor));
            lock (gate) factories[type] = constructor;
        }

        public void RegisterSingleton<TInterface>(TInterface instance) where TInterface : class => RegisterType(typeof(TInterface), () => instance);

        public void RegisterSingleton<TInterface>(Func<TInterface> constructor) where TInterface : class => RegisterType(typeof(TInterface), Once(() => constructor()));

        public TType ConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface
        {
            var instance = IoCConstruct<TType>();
            RegisterSingleton<TInterface>(instance);
            return instance;
        }

        public void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface =>
            RegisterType(typeof(TInterface), Once(() => IoCConstruct(typeof(TType))));

        // Wraps a factory so that it runs once (on first call) and its result is shared afterwards.
        internal static Func<object> Once(Func<object> factory)
        {
            object sync = new object(), value = null;
            var built = false;
            return () =>
            {
                lock (sync)
                {
                    if (!built)
                    {
                        value = factory();
                        built = true;
                    }
                    return value;
                }
            };
        }

        private Func<object> Factory(Type type)
        {
            lock (gate) return factories.TryGetValue(type, out var factory) ? factory : null;
        }

        private bool TryConstruct(Type type, out object built)
        {
            built = null;
            if (!type.IsClass || type.IsAbstract || type.ContainsGenericParameters) return false;
            var constructor = type.GetConstructors()
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault(c => c.GetParameters().All(p => Factory(p.ParameterType) != null || p.HasDefaultValue));
            if (constructor == null) return false;
            building ??= new HashSet<Type>();
            if (!building.Add(type)) return false; // a dependency cycle back to this type
            try
            {
                var args = constructor.GetParameters()
                    .Select(p => Factory(p.ParameterType) is Func<object> f ? f() : p.DefaultValue).ToArray();
                built = constructor.Invoke(BindingFlags.DoNotWrapExceptions, null, args, null);
                return true;
            }
            finally
            {
                building.Remove(type);
            }
        }
    }

    public class ServiceTypeAndImplementationTypePair
    {
        public ServiceTypeAndImplementationTypePair(List<Type> serviceTypes, Type implementationType)
        {
            ServiceTypes = serviceTypes;
            ImplementationType = implementationType;
        }

        public List<Type> ServiceTypes { get; }
        public Type ImplementationType { get; }
    }

    public static class MvxTypeExtensions
    {
        // Non-abstract, non-generic classes of the assembly that have a public constructor.
        public static IEnumerable<Type> CreatableTypes(this Assembly assembly)
        {
            Type[] types;
            try { types = assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            return types.Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && t.GetConstructors().Length > 0);
        }

        public static IEnumerable<Type> EndingWith(this IEnumerable<Type> types, string endingWith) =>
            types.Where(t => t.Name.EndsWith(endingWith, StringComparison.Ordinal));

        public static IEnumerable<ServiceTypeAndImplementationTypePair> AsInterfaces(this IEnumerable<Type> types) =>
            types.Select(t => new ServiceTypeAndImplementationTypePair(t.GetInterfaces().ToList(), t));

        // One instance per class, built on first resolve, shared by all of its interfaces.
        public static void RegisterAsLazySingleton(this IEnumerable<ServiceTypeAndImplementationTypePair> pairs)
        {
            var provider = Mvx.IoCProvider;
            foreach (var pair in pairs.ToList())
            {
                var implementation = pair.ImplementationType;
                var shared = MvxIoCProvider.Once(() => provider.IoCConstruct(implementation));
                foreach (var service in pair.ServiceTypes) provider.RegisterType(service, shared);
            }
        }
    }
}
