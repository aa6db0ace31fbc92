/*
 * Container contract: resolve reference types by type or by type plus name, register bindings, and
 * inject into an existing object through BuildUp.
 */
using System;

namespace Zenralix.Interfaces.DependencyInjection
{
    public interface IDependencyInjection
    {
        T Get<T>() where T : class;
        T Get<T>(string name) where T : class;
        /// <summary>
        /// Bindings are one shared instance unless isSingleton is false.
        /// </summary>
        void AddBinding(Type sourceType, Type targetType, bool isSingleton = true);
        /// <summary>
        /// Binds the source type to an instance that already exists, instead of a type the
        /// container builds.
        /// </summary>
        void AddBinding(Type sourceType, object target);

        /// <summary>
        /// Unlike AddBinding, named bindings default isSingleton to false, so true must be passed
        /// to get one shared instance.
        /// </summary>
        void AddNamedBinding(Type sourceType, Type targetType, string named, bool isSingleton = false);
        void AddNamedBinding(Type sourceType, object target, string named);
        void BuildUp(object input);
    }
}
