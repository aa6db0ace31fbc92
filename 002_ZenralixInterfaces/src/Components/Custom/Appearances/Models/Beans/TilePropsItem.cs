/*
 * A named tile style part with a list of TilePropsOption entries read from "options"; both are
 * exposed only through getters.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Appearances.Models.Beans
{
  [DataContract]
  public class TilePropsItem
  {
    #region Key Names
    private const string KeyName = "name";
    private const string KeyOptions = "options";
    #endregion

    #region Members

    [DataMember(Name = KeyName)]
    protected string _name;

    [DataMember(Name = KeyOptions)]
    protected IList<TilePropsOption> _options;

    #endregion

    #region Properties

    public string Name
    {
      get { return _name; }
    }

    /// <summary>
    /// Hands out the stored list itself, so callers share it and can change it.
    /// </summary>
    public IList<TilePropsOption> Options
    {
      get { return _options; }
    }

    #endregion
  }
}
