/*
 * Sets a coId's resources of type T either from a ready list or from a JSON string.
 */
using System.Collections.Generic;

namespace Zenralix.Interfaces.Components.Custom.Resources.Writers
{
    public interface ICustomResourceWriter<T> where T : class
    {
        void SetCustomResources(int coId, IList<T> entries);
        void SetCustomResources(int coId, string json);
    }
}
