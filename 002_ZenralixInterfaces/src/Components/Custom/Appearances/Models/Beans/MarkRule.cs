/*
 * A mark rule with an id, a legend name, a colour and a filter string, each read from its own JSON
 * key into a protected field. The setters throw InvalidOperationException, so values come only
 * from deserialization or from subclasses.
 */
using Zenralix.Interfaces.Components.Custom.Resources.Models.Beans;
using System;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Appearances.Models.Beans
{
  [DataContract]
  public class MarkRule
  {
    #region Key Names
    private const string KeyId = "id";
    private const string KeyNameOnLegend = "name_on_legend";
    private const string KeyColor = "color";
    private const string KeyFilter = "filter";
    #endregion

    #region Members

    [DataMember(Name = KeyId)]
    protected int _id;

    [DataMember(Name = KeyNameOnLegend)]
    protected string _nameOnLegend;

    [DataMember(Name = KeyColor)]
    protected string _color;

    /// <summary>
    /// The filter and colour are kept as raw strings; no parsing or validation happens here.
    /// </summary>
    [DataMember(Name = KeyFilter)]
    protected string _filter;

    #endregion

    #region Properties

    public int Id
    {
      get { return _id; }
      set { throw new InvalidOperationException(); }
    }

    public string NameOnLegend
    {
      get { return _nameOnLegend; }
      set { throw new InvalidOperationException(); }
    }

    public string Color
    {
      get { return _color; }
      set { throw new InvalidOperationException(); }
    }

    public string Filter
    {
      get { return _filter; }
      set { throw new InvalidOperationException(); }
    }

    #endregion
  }
}
