/*
 * Mutable request description that INetManager accepts: the command, the priority, an optional
 * parser, and a parameter list that may be null. AddHttpParams adds named values to that list.
 */
using System.Collections.Generic;
using Zenralix.Interfaces.Components.Network.Parser;

namespace Zenralix.Interfaces.Components.Network.RequestParams;

public interface IRequestParamsData
{
    string? HttpCommand { get; set; }
    RequestPriority Priority { get; set; }
    IParser? Parser { get; set; }
    IList<IRequestParameter>? Data { get; set; }
    IRequestParamsData Create();
    void AddHttpParams(string name, object value);
}
