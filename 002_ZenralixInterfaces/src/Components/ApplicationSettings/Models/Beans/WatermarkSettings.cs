/*
 * Watermark options: an on/off flag plus text, colour and font size. Colour and font size are kept
 * as raw strings with no parsing.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.ApplicationSettings.Models.Beans;

[DataContract]
public class WatermarkSettings
{
    private const string KeyEnable = "enable";
    private const string KeyText = "text";
    private const string KeyTextColor = "text_color";
    private const string KeyFontSize = "font_size";

    [DataMember(Name = KeyEnable)]
    protected bool? _enable;

    [DataMember(Name = KeyText)]
    protected string _text;

    [DataMember(Name = KeyTextColor)]
    protected string _textColor;

    [DataMember(Name = KeyFontSize)]
    protected string _fontSize;

    /// <summary>
    /// A missing enable key reads as true, so the watermark is on unless it is explicitly disabled;
    /// the setter always stores a non-null value.
    /// </summary>
    public bool Enable
    {
        get => _enable ?? true;
        set => _enable = value;
    }

    public string Text { get => _text; set => _text = value; }
    public string TextColor { get => _textColor; set => _textColor = value; }
    public string FontSize { get => _fontSize; set => _fontSize = value; }
}
