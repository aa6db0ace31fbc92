/*
 * Groups three tile styling parts, side, background and border, each a TilePropsItem under its own
 * key. The properties are getter-only, so values are set by deserialization or by subclasses
 * through the protected fields.
 */
using Zenralix.Interfaces.Components.Custom.Resources.Models.Beans;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Appearances.Models.Beans
{
  [DataContract]
  public class TileProps
  {
    #region Key Names
    private const string KeySide = "side";
    private const string KeyBackground = "background";
    private const string KeyBorder = "border";
    #endregion

    #region Members

    [DataMember(Name = KeySide)]
    protected TilePropsItem _side;

    [DataMember(Name = KeyBackground)]
    protected TilePropsItem _background;

    [DataMember(Name = KeyBorder)]
    protected TilePropsItem _border;

    #endregion

    #region Properties

    /// <summary>
    /// Returns the stored item itself, not a copy.
    /// </summary>
    public TilePropsItem Side
    {
      get { return _side; }
    }

    public TilePropsItem Background
    {
      get { return _background; }
    }

    public TilePropsItem Border
    {
      get { return _border; }
    }

    #endregion
  }
}
