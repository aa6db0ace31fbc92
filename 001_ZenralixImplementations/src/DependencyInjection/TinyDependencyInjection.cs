/*
 * Implements the dependency injection abstraction over TinyIoC's static Current container, so
 * every instance of this class reads and writes the same registrations. Types, named types and
 * existing objects are registered, then resolved by type or name. BuildUp fills marked properties
 * of an object that already exists. The default of isSingleton differs between overloads: true for
 * the Type-based AddBinding, false for the named and generic ones.
 */
using Zenralix.Interfaces.DependencyInjection;
using System;
using System.Linq;
using System.Reflection;
using TinyIoC;

namespace Zenralix.Implementations.DependencyInjection
{
    public class TinyDependencyInjection : IDependencyInjection
    {
        public T Get<T>() where T : class
        {
            return TinyIoCContainer.Current.Resolve<T>();
        }

        public T Get<T>(string name) where T : class
        {
            return TinyIoCContainer.Current.Resolve<T>(name);
        }

        /// <summary>
        /// Unlike the other overloads, this defaults to singleton, so a call without the flag
        /// shares one instance.
        /// </summary>
        public void AddBinding(Type sourceType, Type targetType, bool isSingleton = true)
        {
            var container = TinyIoCContainer.Current;

            if (isSingleton)
            {
                container.Register(sourceType, targetType).AsSingleton();
            }
            else
            {
                container.Register(sourceType, targetType).AsMultiInstance();
            }
        }
        public void AddNamedBinding(Type sourceType, Type targetType, string named, bool isSingleton = false)
        {
            var container = TinyIoCContainer.Current;

            if (isSingleton)
            {
                container.Register(sourceType, targetType, named).AsSingleton();
            }
            else
            {
                container.Register(sourceType, targetType, named).AsMultiInstance();
            }
        }

        /// <summary>
        /// This registers an already created object under a name, so every resolution by that name
        /// returns that same object.
        /// </summary>
        public void AddNamedBinding(Type sourceType, object target, string named)
        {
            TinyIoCContainer.Current.Register(sourceType, target, named);
        }

        /// <summary>
        /// Properties are injected only when they have a getter and a setter, which may be
        /// non-public, have a reference type and carry the Inject attribute. Properties that
        /// already hold a value are left untouched.
        /// </summary>
        public void BuildUp(object input)
        {
            var c = TinyIoCContainer.Current;

            foreach (var property in GetProperties(input)
                .Where(property => property.GetGetMethod(true) != null &&
                                   property.GetSetMethod(true) != null &&
                                   !property.PropertyType.IsValueType &&
                                   property.GetCustomAttributes(typeof(Inject), true).Length > 0))
            {
                if (property.GetValue(input, null) != null)
                    continue;

                try
                {
                    property.SetValue(input, c.Resolve(property.PropertyType), null);
                }
                catch (TinyIoCResolutionException e)
                {
                    Console.WriteLine(e.Message + " " + e.StackTrace);
                }
            }
        }

        public void AddBinding<RegisterType, RegisterImplementation>(bool isSingleton = false)
            where RegisterType : class
            where RegisterImplementation : class, RegisterType
        {
            var container = TinyIoCContainer.Current;

            if (isSingleton)
            {
                container.Register<RegisterType, RegisterImplementation>().AsSingleton();
            }
            else
            {
                container.Register<RegisterType, RegisterImplementation>().AsMultiInstance();
            }
        }

        /// <summary>
        /// An existing object is registered for the type, so every resolution of that type returns
        /// this instance.
        /// </summary>
        public void AddBinding(Type sourceType, object target)
        {
            TinyIoCContainer.Current.Register(sourceType, target);
        }

        private static PropertyInfo[] GetProperties(object input)
        {
            return input.GetType().GetProperties(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
        }
    }
}
