/*
 * Event arguments carrying a list of custom action items. The list reference is fixed by the
 * constructor.
 */
using System.Collections.Generic;

namespace Zenralix.Interfaces.Presenters.PresenterItems.EventsArgs;

public class CustomActionPresenterItemArgs
     : System.EventArgs
{
    public IList<CustomActionPresenterItem> Value { get; }

    public CustomActionPresenterItemArgs(IList<CustomActionPresenterItem> value)
    {
        Value = value;
    }
}
