/*
 * Event argument carrying the reference-to-list items of a custom object form. The list reference
 * is fixed at construction.
 */
using System;
using System.Collections.Generic;
using Zenralix.Interfaces.Presenters.CustomObjectForm.Beans;
using Zenralix.Interfaces.Presenters.PresenterItems;

namespace Zenralix.Interfaces.Presenters.CustomObjectForm.EventsArgs
{
    public class CustomObjectRtlItemsArgs : EventArgs
    {
        public IList<ReferenceToListPresenterItem> Value { get; }
        
        public CustomObjectRtlItemsArgs(IList<ReferenceToListPresenterItem> value)
        {
            Value = value;
        }
    }
}
