namespace Zenralix.Interfaces.Components.Network.RequestParams;

/// <summary>
/// Data transferred to the server 
/// </summary>
public interface IRequestParameter
{
    /// <summary>
    /// Name and untyped value of one request parameter.
    /// </summary>
    string Name { get; }
    object Data { get; }
}
