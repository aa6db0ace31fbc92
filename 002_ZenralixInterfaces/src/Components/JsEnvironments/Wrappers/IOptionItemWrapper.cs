namespace Zenralix.Interfaces.Components.JsEnvironments.Wrappers
{
    /// <summary>
    /// Represents field option item to work with field in js wrapper.
    /// </summary>
    public interface IOptionItemWrapper
    {
        /// <summary>
        /// Gets or sets field option value.
        /// </summary>
        string Value { get; set; }
        /// <summary>
        /// Gets or sets field option name string.
        /// </summary>
        string Name { get; set; }
        /// <summary>
        /// Indicates visibility of option item.
        /// </summary>
        bool IsVisible { get; set; }
    }
}
