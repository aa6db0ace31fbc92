/*
 * Groups form items under a title and alias, with a visibility flag and an optional embedded view.
 * setVisible is the JavaScript column interface's way of changing IsVisible.
 */
using System.Collections.Generic;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;

namespace Zenralix.Interfaces.Presenters.PresenterItems
{
    public class CustomObjectFormSection: IJsFormColumn
    {
        public string Title { get; set; }
        public string Alias { get; set; }
        public bool IsVisible { get; set; }
        public CustomObjectFormEmbeddedView EmbeddedView { get; set; }
        public IList<CustomObjectFormItem> FormItems { get; set; }

        public void setVisible(bool value)
        {
            IsVisible = value;
        }

        public bool HasEmbeddedView()
        {
            // True whenever an embedded view is assigned.
            return EmbeddedView != null;
        }
    }
}
