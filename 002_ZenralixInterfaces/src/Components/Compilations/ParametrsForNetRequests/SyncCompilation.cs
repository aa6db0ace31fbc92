/*
 * Request parameter that carries one compilation id, serialized under "id"; the property is
 * virtual and, unlike the DAO types, can be set.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Zenralix.Interfaces.Components.Compilations.ParametrsForNetRequests
{
  [DataContract]
  public class SyncCompilation
  {
    private const string KeyId = "id";

    [DataMember(Name = KeyId)]
    private int _id;

    public virtual int Id
    {
      get { return _id; }
      set { _id = value; }
    }
  }
}
