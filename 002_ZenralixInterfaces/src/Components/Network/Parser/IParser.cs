namespace Zenralix.Interfaces.Components.Network.Parser;

/// <summary>
/// Transforms string of Json type into class living in the project. Can mix data to the class. Does not have knowledge about NetManager. Data passes in.
/// </summary>
public interface IParser
{
    /// <summary>
    /// Mixis incoming json string with class living in this project.
    /// </summary>
    /// <typeparam name="T">Class to mix data with.</typeparam>
    /// <param name="jsonByteArray">String of Json type.</param>
    T Pars<T>(byte[] jsonByteArray) where T : class, new();
}
