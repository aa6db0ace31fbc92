using System;

namespace Zenralix.Interfaces.Presenters.CreateNewEvent.Beans
{
    /// <summary>
    /// Values are explicit from 0 to 6; DateTime was added after Time and Enum, so order does not
    /// follow meaning.
    /// </summary>
    public enum FieldInputType : byte
    {
        Text = 0,
        Number = 1,
        Date = 2,
        Time = 3,
        Autonumber = 4,
        Enum = 5,
        DateTime = 6,

        // Only other versions have these: the activity picker, the site picker (with info) and a
        // date-only row ("d" format) next to the Date rows ("g" format).
        Autocomplete = 7,
        AutocompleteInfo = 8,
        Day = 9
    }
}
