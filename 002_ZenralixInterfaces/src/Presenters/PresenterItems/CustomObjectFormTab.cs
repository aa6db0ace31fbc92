/*
 * Groups form sections into one tab with a title, alias, visibility and tab type. It exposes its
 * sections to the JavaScript interface as columns.
 */
using System.Collections.Generic;
using System.Linq;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;
using Zenralix.Interfaces.Presenters.PresenterItems.Beans;


namespace Zenralix.Interfaces.Presenters.PresenterItems
{
    public class CustomObjectFormTab: IJsFormSection
    {
        public string Title { get; set; }
        public string Alias { get; set; }
        public bool IsVisible { get; set; }
        public FormTabType Type { get; set; }
        public IList<CustomObjectFormSection> FormSections { get; set; }

        /// <summary>
        /// Builds a new list on every read, so adding to it does not change FormSections.
        /// FormSections must be set first, or this throws.
        /// </summary>
        public IList<IJsFormColumn> Columns =>
            FormSections.Cast<IJsFormColumn>().ToList();

        public void setVisible(bool value)
        {
            IsVisible = value;
        }
    }
}
