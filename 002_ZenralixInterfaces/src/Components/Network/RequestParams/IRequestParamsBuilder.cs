/*
 * Assembles IRequestParams. Callers set the write-only fields, add HTTP parameters by name, then
 * call Build. Create returns a builder.
 */
using Zenralix.Interfaces.Components.Network.Parser;

namespace Zenralix.Interfaces.Components.Network.RequestParams;

public interface IRequestParamsBuilder {
    byte[] TransmitData { set; }
    string HttpCommand { set; }
    string Method { set; }
    IParser? Parser { set; }
    RequestPriority Priority { set; }
    /// <summary>
    /// The only member here that can be read back, and it may be null.
    /// </summary>
    string? RequestId { get; set; }

    IRequestParams Build();
    void AddHttpParams(string name, string value);
    void AddHttpParams(string name, object value);
    IRequestParamsBuilder Create();
}
