/*
 * Holds the parameters of one request as read-only values. Offset is the only value that changes
 * after construction, so a caller can page through results by advancing it on the same holder.
 */
using System.Collections.Generic;
using Zenralix.Interfaces.Presenters.PresenterItems;

namespace Zenralix.Implementations.Presenters.CustomViews.Standard.Beans
{
    public class RequestParamsHolder
    {
        /// <summary>
        /// Full form: each argument is assigned as given. The two lists keep the references passed
        /// in, so later changes the caller makes to them show through here.
        /// </summary>
        public RequestParamsHolder(int coId, int ciId, int parentCoId, int parentCiId, int fieldId, int formId, int refCoId,
            int refViewId, bool constructDisplayFormat, string query, int offset, IList<int> selectedIds, bool isView,
            IList<CustomObjectFormItem> formItems, string qualifier)
        {
            CoId = coId;
            CiId = ciId;
            ParentCoId = parentCoId;
            ParentCiId = parentCiId;
            FieldId = fieldId;
            FormId = formId;
            RefCoId = refCoId;
            RefViewId = refViewId;
            ConstructDisplayFormat = constructDisplayFormat;
            Query = query;
            Offset = offset;
            SelectedIds = selectedIds;
            FormItems = formItems;
            IsView = isView;
            Qualifier = qualifier;
        }

        /// <summary>
        /// Short form for a reference lookup. Every other int stays 0, both flags stay false and
        /// SelectedIds stays null. FormItems gets an empty list, so callers can enumerate it
        /// without a null check.
        /// </summary>
        public RequestParamsHolder(int refCoId, int refViewId, string qualifier, string query)
        {
            RefCoId = refCoId;
            RefViewId = refViewId;
            Qualifier = qualifier;
            Query = query;
            FormItems = new List<CustomObjectFormItem>();
        }

        public int CoId { get; }

        public int CiId { get; }

        public int ParentCoId { get; }

        public int ParentCiId { get; }

        public int FieldId { get; }

        public int FormId { get; }

        public int RefCoId { get; }

        public int RefViewId { get; }

        public bool ConstructDisplayFormat { get; }

        public string Query { get; }

        public int Offset { get; private set; }

        public bool IsView { get; }

        public IList<int> SelectedIds { get; }

        public IList<CustomObjectFormItem> FormItems { get; }
        
        public string Qualifier { get; }

        /// <summary>
        /// Adds count to the current Offset. For example, starting at 0, two calls with 20 leave it
        /// at 40; a negative count moves it back.
        /// </summary>
        public void IncreaseOffsetBy(int count)
        {
            Offset += count;
        }
    }
}
