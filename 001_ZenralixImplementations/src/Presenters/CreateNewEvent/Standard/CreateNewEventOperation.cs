/*
 * Implements ICreateNewEventOperation with only a parameterless constructor and no members of its
 * own.
 */
using Zenralix.Interfaces.Presenters.CreateNewEvent;

namespace Zenralix.Implementations.Presenters.CreateNewEvent.Standard
{
    public class CreateNewEventOperation : ICreateNewEventOperation
    {
        public CreateNewEventOperation()
        {
        }
    }
}
