namespace Zenralix.Interfaces.Components.Custom.Presavers.Models.Beans
{
    /// <summary>
    /// One form tab holding ordered sections; Type is a free string, not an enum.
    /// </summary>
    public class PresaveFormTab
    {
        /// <summary>
        /// Tab title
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
        /// TabType
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Sections
        /// </summary>
        public IList<PresaveFormSection> Sections { get; set; }
    }
}
