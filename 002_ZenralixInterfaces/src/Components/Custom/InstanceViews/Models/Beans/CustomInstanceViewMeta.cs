namespace Zenralix.Interfaces.Components.Custom.InstanceViews.Models.Beans
{
    /// <summary>
    /// Parameters describing which records a view shows; it carries no serialization attributes.
    /// </summary>
    public class CustomInstanceViewMeta
    {
        public int CoId { get; set; }
        /// <summary>
        /// JSON-строка с набором условий для отображаемых записей "{\"key\":\"value\"}"
        /// </summary>
        public string Conditions { get; set; }

        /// <summary>
        /// SQL where условия
        /// </summary>
        public string Query { get; set; }

        /// <summary>
        /// The parent ids stay zero when the view is not embedded under a parent record.
        /// </summary>
        public int ParentCoId { get; set; }

        public int ParentCiId { get; set; }

        public int ParentFieldId { get; set; }

        /// <summary>
        /// View type
        /// </summary>
        public CustomInstanceViewType ViewType { get; set; }
    }
}
