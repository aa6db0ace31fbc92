/*
 * Implements the dependency injection abstraction over a single Ninject StandardKernel owned by
 * each instance. Bindings are registered through the AddBinding and AddNamedBinding overloads, and
 * the Get methods later resolve from that same kernel. Without the singleton flag, bindings use
 * Ninject's default transient scope.
 */
using Zenralix.Interfaces.DependencyInjection;
using Ninject;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenralix.Implementations.DependencyInjection
{
    public class NinjectDependencyInjection : IDependencyInjection
    {
        private readonly StandardKernel _kernel;
        public NinjectDependencyInjection()
        {
            _kernel = new StandardKernel();
        }

        public T Get<T>() where T : class
        {
            return _kernel.Get<T>();
        }

        public T Get<T>(string name) where T : class
        {
            return _kernel.Get<T>(name);
        }
        /// <summary>
        /// Each Parameter becomes a Ninject ConstructorArgument matched by name. Each ParameterName
        /// must therefore equal a constructor parameter name of the type being resolved.
        /// </summary>
        public T GetWithParameters<T>(List<Parameter> parameters)
        {
            var list = new List<Ninject.Parameters.IParameter>();

            foreach (var parameter in parameters)
            {
                list.Add(new Ninject.Parameters.ConstructorArgument(parameter.ParameterName, parameter.ParameterValue));
            }

            return _kernel.Get<T>(list.ToArray());
        }
        public object Get(Type type)
        {
            return _kernel.Get(type);
        }
        /// <summary>
        /// This binds several service types to one implementation. With isSingleton set, all of
        /// those types share the single instance.
        /// </summary>
        public void AddBinding(Type[] sourceTypes, Type targetType, bool isSingleton = false)
        {
            var binding = _kernel.Bind(sourceTypes)
                .To(targetType);

            if (isSingleton)
            {
                binding.InSingletonScope();
            }
        }
        public void AddBinding(Type sourceType, Type targetType, bool isSingleton = false)
        {
            var binding = _kernel.Bind(sourceType)
                .To(targetType);

            if (isSingleton)
            {
                binding.InSingletonScope();
            }
        }

        /// <summary>
        /// The factory is called on each resolution unless isSingleton is set. In that case it is
        /// called once and its result is reused.
        /// </summary>
        public void AddBinding<T>(Func<T> func, bool isSingleton = false)
        {
            var binding = _kernel.Bind(typeof(T))
                    .ToMethod(t => func());

            if (isSingleton)
            {
                binding.InSingletonScope();
            }
        }

        /// <summary>
        /// The name lets Get&lt;T&gt;(name) choose this binding when several bindings exist for the
        /// same source type.
        /// </summary>
        public void AddNamedBinding(Type sourceType, Type targetType, string named, bool isSingleton = false)
        {
            if (isSingleton)
                _kernel.Bind(sourceType).To(targetType).InSingletonScope().Named(named);
            else
                _kernel.Bind(sourceType).To(targetType).Named(named);
        }
    }
}
