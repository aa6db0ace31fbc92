/*
 * One tile styling option: a name, an integer width, a colour string and a rule string, each under
 * its own JSON key and exposed through getters only.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Appearances.Models.Beans
{
  [DataContract]
  public class TilePropsOption
  {
    #region Key Names
    private const string KeyName = "name";
    private const string KeyWidth = "width";
    private const string KeyColor = "color";
    private const string KeyRule = "rule";
    #endregion

    #region Members

    [DataMember(Name = KeyName)]
    protected string _name;

    /// <summary>
    /// An int field, so a width that is never set reads as 0.
    /// </summary>
    [DataMember(Name = KeyWidth)]
    protected int _width;

    [DataMember(Name = KeyColor)]
    protected string _color;

    [DataMember(Name = KeyRule)]
    protected string _rule;

    #endregion

    #region Properties

    public string Name
    {
      get { return _name; }
    }

    public int Width
    {
      get { return _width; }
    }

    public string Color
    {
      get { return _color; }
    }

    public string Rule
    {
      get { return _rule; }
    }

    #endregion
  }
}
