// Stand-in for the TinyIoC container, which no package registry here serves. It has only the
// members that TinyDependencyInjection calls: type, instance and named registrations, singleton or
// multi-instance lifetimes, resolution through the greediest constructor whose parameters can all
// be resolved, and unregistered concrete classes built on demand.
using System.Reflection;

namespace TinyIoC
{
    public class TinyIoCResolutionException : Exception
    {
        public TinyIoCResolutionException(Type type, Exception inner = null)
            : base($"Unable to resolve type: {type.FullName}", inner)
        {
        }
    }

    public sealed class TinyIoCContainer
    {
        public static TinyIoCContainer Current { get; } = new TinyIoCContainer();

        private readonly Dictionary<(Type, string), RegisterOptions> _registrations = new();
        private readonly object _lock = new();

        public RegisterOptions Register(Type registerType, Type registerImplementation, string name = "") =>
            Add(registerType, name, new RegisterOptions(registerImplementation, null));

        public RegisterOptions Register(Type registerType, object instance, string name = "") =>
            Add(registerType, name, new RegisterOptions(instance.GetType(), instance));

        public RegisterOptions Register<TRegister, TImplementation>() where TRegister : class where TImplementation : class, TRegister =>
            Register(typeof(TRegister), typeof(TImplementation));

        public T Resolve<T>(string name = "") where T : class => (T)Resolve(typeof(T), name);

        public object Resolve(Type type) => Resolve(type, "");

        private object Resolve(Type type, string name)
        {
            lock (_lock)
            {
                try
                {
                    return ResolveCore(type, name ?? "", new Stack<Type>());
                }
                catch (TinyIoCResolutionException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    throw new TinyIoCResolutionException(type, e is TargetInvocationException { InnerException: not null } ? e.InnerException : e);
                }
            }
        }

        private RegisterOptions Add(Type type, string name, RegisterOptions options)
        {
            lock (_lock)
            {
                _registrations[(type, name ?? "")] = options;
            }
            return options;
        }

        private object ResolveCore(Type type, string name, Stack<Type> path)
        {
            if (_registrations.TryGetValue((type, name), out var registration))
            {
                if (registration.Instance != null)
                    return registration.Instance;
                var created = Construct(registration.ImplementationType, path);
                if (registration.IsSingleton)
                    registration.Instance = created;
                return created;
            }
            // A name without a registration of its own throws here; TinyIoC by default falls back
            // to the unnamed registration.
            if (name != "" || !IsConstructible(type))
                throw new TinyIoCResolutionException(type);
            return Construct(type, path);
        }

        private static bool IsConstructible(Type type) =>
            type.IsClass && !type.IsAbstract && type != typeof(string) && !type.IsGenericTypeDefinition;

        private bool CanResolve(Type type, Stack<Type> path) =>
            !path.Contains(type) && (_registrations.ContainsKey((type, "")) ||
                                     IsConstructible(type) && GreediestConstructor(type, path) != null);

        private ConstructorInfo GreediestConstructor(Type type, Stack<Type> path)
        {
            path.Push(type);
            try
            {
                return type.GetConstructors()
                    .OrderByDescending(c => c.GetParameters().Length)
                    .FirstOrDefault(c => c.GetParameters().All(p => p.HasDefaultValue || CanResolve(p.ParameterType, path)));
            }
            finally
            {
                path.Pop();
            }
        }

        private object Construct(Type type, Stack<Type> path)
        {
            var constructor = GreediestConstructor(type, path) ?? throw new TinyIoCResolutionException(type);
            path.Push(type);
            try
            {
                var arguments = constructor.GetParameters()
                    .Select(p => p.HasDefaultValue && !CanResolve(p.ParameterType, path)
                        ? p.DefaultValue
                        : ResolveCore(p.ParameterType, "", path))
                    .ToArray();
                return constructor.Invoke(arguments);
            }
            finally
            {
                path.Pop();
            }
        }

        public sealed class RegisterOptions
        {
            internal RegisterOptions(Type implementationType, object instance)
            {
                ImplementationType = implementationType;
                Instance = instance;
                IsSingleton = true;
            }

            internal Type ImplementationType { get; }
            internal object Instance { get; set; }
            internal bool IsSingleton { get; private set; }

            public RegisterOptions AsSingleton()
            {
                IsSingleton = true;
                return this;
            }

            public RegisterOptions AsMultiInstance()
            {
                IsSingleton = false;
                // An instance registration turned multi-instance here drops the instance and
                // builds its type anew on each resolve; TinyIoC throws a registration exception
                // instead.
                Instance = null;
                return this;
            }
        }
    }
}
