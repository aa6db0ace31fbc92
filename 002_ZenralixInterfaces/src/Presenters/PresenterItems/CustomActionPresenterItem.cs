/*
 * Holds one custom action as the presenter sees it: its identity, display name, owning view, click
 * callback, condition script, sort order, type and text styling. Every value is set once in the
 * constructor and exposed through get-only properties, so an item cannot change after it is built.
 */
using System;
using Zenralix.Interfaces.Presenters.PresenterItems.Beans;

namespace Zenralix.Interfaces.Presenters.PresenterItems
{
    public class CustomActionPresenterItem
    {
        /// <summary>
        /// When omitted, the type defaults to Default, the text colour to "#778899" and the text is
        /// not bold. No argument is checked, so null strings or a null callback are stored as
        /// given.
        /// </summary>
        public CustomActionPresenterItem(int id,
            string alias,
            string name,
            int viewId,
            Action<CustomActionPresenterItemParams> customActionClick,
            string conditionScript,
            int order,
            CustomActionPresenterItemTypes type = CustomActionPresenterItemTypes.Default,
            string textColor = "#778899",
            bool isBold = false)
        {
            Id = id;
            Alias = alias;
            Name = name;
            ViewId = viewId;
            CustomActionClick = customActionClick;
            ConditionScript = conditionScript;
            Order = order;
            Type = type;
            TextColor = textColor;
            IsBold = isBold;
        }

        public int Id { get; }
        public string Alias { get; }
        public string Name { get; }
        public int ViewId { get; }
        /// <summary>
        /// Takes the context of the action as CustomActionPresenterItemParams and is stored exactly
        /// as passed in.
        /// </summary>
        public Action<CustomActionPresenterItemParams> CustomActionClick { get; }
        public string ConditionScript { get; }
        public int Order { get; }
        public CustomActionPresenterItemTypes Type { get; }
        public string TextColor { get; }
        public bool IsBold { get; }
    }
}
