using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Zenralix.Interfaces.Components.Compilations.Models.Dao
{
  /// <summary>
  /// Only the id is serialized; KeyHash is declared but is not used in this class.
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

    #endregion

    #region Свойства

    public int Id
    {
      get { return _id; }
    }
    #endregion
  }
}
