/*
 * A form definition whose name, script condition, read-only flag, field list, related and
 * reference-to-list items, order and tab layout are filled only through data-member fields during
 * deserialization. Every public property is effectively read-only because its setter throws
 * InvalidOperationException, so callers cannot alter a loaded form. Fields whose keys are absent
 * from the payload stay null, except the read-only flag, which stays false, and the order, which
 * the property reports as 0.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Zenralix.Interfaces.Components.Custom.Resources.Models.Beans;

namespace Zenralix.Interfaces.Components.Custom.Forms.Models.Beans
{
    [DataContract]
    public class CustomForm : CustomResource
    {
        private const string KeyName = "name";
        private const string KeyScriptCondition = "condition";
        private const string KeyFields = "fields";
        private const string KeyRelated = "related";
        private const string KeyReferenceToList = "reference_to_list";
        private const string KeyReadOnly = "read_only";
        private const string KeyOrder = "order";
        private const string KeyVisualization = "visualization";

        [DataMember(Name = KeyName)]
        protected string? _name;

        [DataMember(Name = KeyScriptCondition)]
        protected string? _scriptCondition;

        [DataMember(Name = KeyReadOnly)]
        protected bool _readOnly;

        /// <summary>
        /// These lists stay null when their keys are missing. The properties hand back these same
        /// list instances, so any change a caller makes to a list is visible through the form.
        /// </summary>
        [DataMember(Name = KeyRelated)]
        protected IList<CustomFormRelatedItem> _relatedList = null!;

        [DataMember(Name = KeyReferenceToList)]
        protected IList<CustomFormReferenceToListItem> _referencesToList = null!;

        [DataMember(Name = KeyFields)]
        protected IList<CustomFormField> _customFields = null!;

        [DataMember(Name = KeyOrder)]
        protected int? _order;

        [DataMember(Name = KeyVisualization)]
        protected IList<CustomFormTab>? _visualization = null;

        #region Properties

        public string Name
        {
            get => _name!;
            set => throw new System.InvalidOperationException();
        }

        public string ScriptCondition
        {
            get => _scriptCondition!;
            set => throw new System.InvalidOperationException();
        }

        public IList<CustomFormField> CustomFields
        {
            get => _customFields;
            set => throw new System.InvalidOperationException();
        }

        public IList<CustomFormRelatedItem> RelatedList
        {
            get => _relatedList;
            set => throw new System.InvalidOperationException();
        }

        public IList<CustomFormReferenceToListItem> ReferencesToList
        {
            get => _referencesToList;
            set => throw new System.InvalidOperationException();
        }

        public bool ReadOnly
        {
            get => _readOnly;
            set => throw new System.InvalidOperationException();
        }

        /// <summary>
        /// A missing "order" gives 0 and an order of 3 gives 3, so an absent order cannot be told
        /// apart from zero here.
        /// </summary>
        public int Order
        {
            get => _order.GetValueOrDefault();
            set => throw new System.InvalidOperationException();
        }

        /// <summary>
        /// Null when the payload has no "visualization" key; otherwise each tab parses its own
        /// title and columns.
        /// </summary>
        public IList<CustomFormTab>? Visualization
        {
            get => _visualization;
            set => throw new System.InvalidOperationException();
        }

        #endregion
    }
}
