/*
 * Immutable reference settings for a field: the referenced CO and view ids plus an optional
 * qualifier and display format.
 */
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;

namespace Zenralix.Implementations.Components.JsEnvironments.Standard.Wrappers
{
    public class JsReferenceData : ICustomFieldReferenceData
    {
        /// <summary>
        /// Qualifier and display format default to null when omitted; none of the four values can
        /// change after construction.
        /// </summary>
        public JsReferenceData(int referenceCoId, int referenceViewId, string qualifier = null, string displayFormat = null)
        {
            ReferenceCoId = referenceCoId;
            ReferenceViewId = referenceViewId;
            Qualifier = qualifier;
            DisplayFormat = displayFormat;
        }

        public int ReferenceCoId { get; }

        public int ReferenceViewId { get; }

        public string? DisplayFormat { get; }

        public string? Qualifier { get; }
    }
}
