/*
 * Text styling rule: an id, a text colour and alignment, bold and italic flags, and row text, each
 * read from its own JSON key into a protected field. The properties only read those fields, and
 * every setter throws InvalidOperationException.
 */
using Zenralix.Interfaces.Components.Custom.Resources.Models.Beans;
using System;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Appearances.Models.Beans
{
  [DataContract]
  public class TextRule
  {
    #region Key Names

    private const string KeyId = "id";
    private const string KeyTextColor = "text_color";
    private const string KeyTextAlign = "text_align";
    private const string KeyBold = "bold";
    private const string KeyItalic = "italic";
    private const string KeyRowText = "row_text";

    #endregion

    #region Members

    [DataMember(Name = KeyId)]
    protected int _id;

    [DataMember(Name = KeyTextColor)]
    protected string _textColor;

    /// <summary>
    /// Alignment and colour stay as raw strings; this class neither parses nor checks them.
    /// </summary>
    [DataMember(Name = KeyTextAlign)]
    protected string _textAlign;

    /// <summary>
    /// The bool members keep their default of false when their key is missing from the data.
    /// </summary>
    [DataMember(Name = KeyBold)]
    protected bool _bold;

    [DataMember(Name = KeyItalic)]
    protected bool _italic;

    [DataMember(Name = KeyRowText)]
    protected string _rowText;

    #endregion

    #region Properties

    /// <summary>
    /// Assigning any property throws, so once a rule is read only a subclass can change it.
    /// </summary>
    public int Id
    {
      get { return _id; }
      set { throw new InvalidOperationException(); }
    }

    public string TextColor
    {
      get { return _textColor; }
      set { throw new InvalidOperationException(); }
    }

    public string TextAlign
    {
      get { return _textAlign; }
      set { throw new InvalidOperationException(); }
    }

    public bool Bold
    {
      get { return _bold; }
      set { throw new InvalidOperationException(); }
    }

    public bool Italic
    {
      get { return _italic; }
      set { throw new InvalidOperationException(); }
    }

    public string RowText
    {
      get { return _rowText; }
      set { throw new InvalidOperationException(); }
    }

    #endregion
  }
}
