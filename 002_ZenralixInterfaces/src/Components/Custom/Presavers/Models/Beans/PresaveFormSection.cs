namespace Zenralix.Interfaces.Components.Custom.Presavers.Models.Beans
{
    /// <summary>
    /// Plain form state without serialization attributes, so member names are not bound to any wire
    /// keys.
    /// </summary>
    public class PresaveFormSection
    {
        /// <summary>
        /// Section title
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Special alias
        /// </summary>
        public string Alias { get; set; }

        /// <summary>
        /// Visibility
        /// </summary>
        public bool IsVisible { get; set; }

        /// <summary>
        /// Array of field alias
        /// </summary>
        public IList<string>? FormItems { get; set; }

        /// <summary>
        /// View instance
        /// </summary>
        public string EmbeddedView { get; set; }
    }
}
