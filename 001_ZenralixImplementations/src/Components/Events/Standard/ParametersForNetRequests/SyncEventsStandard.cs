/*
 * An empty concrete subclass of SyncEvents that adds no members.
 */
using Zenralix.Interfaces.Components.Events.ParametersForNetRequests;

namespace Zenralix.Implementations.Components.Events.Standard.ParametersForNetRequests
{
    public class SyncEventsStandard : SyncEvents
    {
        
    }
}
