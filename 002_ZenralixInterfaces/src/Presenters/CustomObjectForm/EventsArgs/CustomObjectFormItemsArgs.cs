/*
 * Event argument carrying a list of custom object form items, set once in the constructor and
 * exposed read-only.
 */
using System;
using System.Collections.Generic;
using Zenralix.Interfaces.Presenters.PresenterItems;

namespace Zenralix.Interfaces.Presenters.CustomObjectForm.EventsArgs
{
    public class CustomObjectFormItemsArgs : EventArgs
    {
        public IList<CustomObjectFormItem> Value { get; }
        
        public CustomObjectFormItemsArgs(IList<CustomObjectFormItem> value)
        {
            Value = value;
        }
    }
}
