using Zenralix.Interfaces.Components.Network.RequestParams;

namespace Zenralix.Implementations.Components.Network.NetworkNoConcatPkg.RequestParams
{
    /// <summary>
    /// One named value of a request; it becomes a top-level key of the JSON body.
    /// </summary>
    public class RequestParameter : IRequestParameter
    {
        public RequestParameter(string name, object data)
        {
            Name = name;
            Data = data;
        }

        public string Name { get; }

        public object Data { get; }
    }
}
