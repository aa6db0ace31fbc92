/*
 * Event argument for form tabs, carrying an array of tab values and a name.
 */
using System;

namespace Zenralix.Interfaces.Presenters.CustomObjectForm.EventsArgs
{
    public class CustomObjectFormTabsArgs : EventArgs
    {
        public string Name { get; }
        public string[] Value { get; }

        /// <summary>
        /// Value comes first, and the title argument becomes Name.
        /// </summary>
        public CustomObjectFormTabsArgs(string[] value, string title)
        {
            Value = value;
            Name = title;
        }
    }
}
