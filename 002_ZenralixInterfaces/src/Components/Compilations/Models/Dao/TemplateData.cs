/*
 * Identifies a template by an id and a hash, read from the "id" and "hash" keys. Both are exposed
 * read-only, and only a subclass can change the hash, through the protected field.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Zenralix.Interfaces.Components.Compilations.Models.Dao
{
  [DataContract]
  public class TemplateData
  {
    #region Константы и поля

    protected const string KeyId = "id";
    protected const string KeyHash = "hash";

    #endregion

    #region Члены описывающие сериализацию в Json

    [DataMember(Name = KeyId)]
    private int _id;

    [DataMember(Name = KeyHash)]
    protected string _hash;
    #endregion

    #region Свойства

    public int Id
    {
      get { return _id; }
    }

    public string Hash
    {
      get { return _hash; }
    }

    #endregion
  }
}
