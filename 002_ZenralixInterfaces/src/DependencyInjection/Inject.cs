/*
 * Marker attribute for properties that carries no data; it may be applied more than once to the
 * same property.
 */
using System;

namespace Zenralix.Interfaces.DependencyInjection
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class Inject : Attribute
    {
        public Inject()
        { }
    }
}
