/*
 * Holds a link and an update time that is kept as text; UpdateAt converts between that text and
 * DateTime in both directions.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.ApplicationSettings.Models.Beans;

[DataContract]
public class LogoCustomerOrPartner
{
    private const string FormatDate = "yyyy-MM-dd HH:mm:ss K";
    private const string KeyLink = "link";
    private const string KeyUpdatedAt = "updated_at";

    [DataMember(Name = KeyLink)]
    protected string _link;

    [DataMember(Name = KeyUpdatedAt)]
    protected string _updateAt;

    public string Link { get => _link; set => _link = value; }

    public DateTime UpdateAt
    {
        // Parses with the invariant culture. A null stored string yields DateTime.MinValue, and
        // text that does not parse throws FormatException.
        get => Convert.ToDateTime(_updateAt, CultureInfo.InvariantCulture);
        // The K specifier appends Z for a UTC value, the offset for a local value and nothing for
        // an unspecified Kind, and the getter can parse all three forms back.
        set => _updateAt = value.ToString(FormatDate, CultureInfo.InvariantCulture);
    }
}
