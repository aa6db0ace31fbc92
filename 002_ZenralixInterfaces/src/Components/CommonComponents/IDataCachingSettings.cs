/*
 * Exposes a read-only list of DataCachingIds entries.
 */
using Zenralix.Interfaces.Components.CommonComponents.Beans;
using System.Collections.Generic;

namespace Zenralix.Interfaces.Components.CommonComponents
{
    public interface IDataCachingSettings
    {
        IList<DataCachingIds> Ids { get; }
    }
}
