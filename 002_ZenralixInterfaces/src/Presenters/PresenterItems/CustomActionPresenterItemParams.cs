/*
 * Carries the context passed to a custom action's click callback: the action, object, instance,
 * view, view mode, parent and related ids, form, and an executor type string. Every property is
 * freely settable.
 */
using Zenralix.Interfaces.Components.Custom.Actions.Models.Beans;

namespace Zenralix.Interfaces.Presenters.PresenterItems
{
    public class CustomActionPresenterItemParams
    {
        public int ActionId { get; set; }

        public int CoId { get; set; }

        /// <summary>
        /// This is the only nullable id, so a missing instance is null here rather than a number.
        /// </summary>
        public int? CiId { get; set; }

        public int ViewId { get; set; }

        public CustomActionViewMode ViewMode { get; set; }

        public int ParentCoId { get; set; }

        public int ParentCiId { get; set; }

        public int ParentFieldId { get; set; }

        public int RelatedFieldId { get; set; }

        public int FormId { get; set; }

        public string ExecByType { get; set; }
    }
}
