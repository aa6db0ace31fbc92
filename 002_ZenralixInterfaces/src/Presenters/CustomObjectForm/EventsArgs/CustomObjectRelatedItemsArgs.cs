/*
 * Event argument carrying the related-view items of a custom object form. The list reference is
 * fixed at construction.
 */
using System;
using System.Collections.Generic;
using Zenralix.Interfaces.Presenters.CustomObjectForm.Beans;
using Zenralix.Interfaces.Presenters.PresenterItems;

namespace Zenralix.Interfaces.Presenters.CustomObjectForm.EventsArgs
{
    public class CustomObjectRelatedItemsArgs : EventArgs
    {
        public IList<RelatedViewPresenterItem> Value { get; }

        public CustomObjectRelatedItemsArgs(IList<RelatedViewPresenterItem> value)
        {
            Value = value;
        }
    }
}
