/*
 * Serializable pair of strings read from the "model" and "expired" keys: a model alias and the
 * alias of its expiry field. Both stay null when their key is absent.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.ApplicationSettings.Models.Beans;

[DataContract]
public class CoCachingInfoBean
{
    private const string KeyModel = "model";
    private const string KeyExpired = "expired";

    [DataMember(Name = KeyModel)]
    protected string _modelAlias;

    [DataMember(Name = KeyExpired)]
    protected string _expiredFieldAlias;

    public string ModelAlias { get => _modelAlias; set => _modelAlias = value; }

    public string ExpiredFieldAlias { get => _expiredFieldAlias; set => _expiredFieldAlias = value; }
}
