/*
 * Request body holding a list of CSyncScope entries under the data key; the property neither
 * creates nor copies the list.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;

namespace Zenralix.Interfaces.Components.Custom.Instances.Controllers.ParametersForNetRequests;

[DataContract]
public class GetHashes {
    private const string KeyData = "data";

    [DataMember(Name = KeyData)]
    protected IList<CSyncScope> _data;
    public IList<CSyncScope> Data { get => _data; set => _data = value; }
}
