using System.Collections.Generic;
using Zenralix.Interfaces.Components.Network.Parser;
using Zenralix.Interfaces.Components.Network.RequestParams;

namespace Zenralix.Implementations.Components.Network.NetworkNoConcatPkg.RequestParams
{
    /// <summary>
    /// What a controller asks the server: the command, its named values, the parser of the reply
    /// and the priority. NetManager turns it into a request.
    /// </summary>
    public class RequestParamsData : IRequestParamsData
    {
        public string HttpCommand { get; set; }

        public RequestPriority Priority { get; set; }

        public IParser Parser { get; set; }

        /// <summary>
        /// Starts empty, because NetManager walks it for commands without parameters too.
        /// </summary>
        public IList<IRequestParameter> Data { get; set; } = new List<IRequestParameter>();

        public IRequestParamsData Create()
        {
            return new RequestParamsData();
        }

        public void AddHttpParams(string name, object value)
        {
            (Data ??= new List<IRequestParameter>()).Add(new RequestParameter(name, value));
        }

        public override string ToString()
        {
            return $"{HttpCommand} ({Data?.Count ?? 0} params, priority {Priority})";
        }
    }
}
