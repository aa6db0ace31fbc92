using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Zenralix.Interfaces.Components.Compilations.Models.Dao
{
  /// <summary>
  /// An action template of a compilation: its id, and its hash so a changed template is fetched
  /// again.
  /// </summary>
  [DataContract]
  public class CompilationAction
  {
    #region Константы и поля

    protected const string KeyId = "id";
    protected const string KeyHash = "hash";

    #endregion

    #region Члены описывающие сериализацию в Json

    [DataMember(Name = KeyId)]
    private int _id;

    [DataMember(Name = KeyHash)]
    private string _hash;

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
