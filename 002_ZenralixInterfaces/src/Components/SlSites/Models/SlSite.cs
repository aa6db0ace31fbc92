/*
 * An abstract data-contract base for a site record. The table id, id, name, info, a mobile flag
 * and a nested gps location are filled from serialized keys into protected fields and exposed
 * read-only. The protected constants KeyCategories, KeyHash and EmptySiteId are not used in this
 * class, and the nested SiteLocationPoint holds latitude, longitude and cgi entries.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Zenralix.Interfaces.Components.Globals.Extensions;

namespace Zenralix.Interfaces.Components.SlSites.Models;

[DataContract]
public abstract class SlSite
{
    public int TableId => _tableId;

    public int Id => _id;

    public string Name => _name;

    public string Info => _info;

    public bool Mobile => _mobile;

    public SiteLocationPoint LocationPoint => _locationPoint;

    private const string KeyTableId = "table_id";
    private const string KeyId = "id";
    private const string KeyName = "name";
    private const string KeyInfo = "info";
    private const string KeyGps = "gps";
    protected const string KeyCategories = "categories";
    private const string KeyMobile = "mobile";
    protected const string KeyHash = "hash";

    protected const int EmptySiteId = -1;

    [DataMember(Name = KeyTableId)] protected int _tableId;

    [DataMember(Name = KeyId)] protected int _id;

    [DataMember(Name = KeyName)] protected string _name;

    [DataMember(Name = KeyInfo)] protected string _info;

    [DataMember(Name = KeyGps)] protected SiteLocationPoint _locationPoint;

    [DataMember(Name = KeyMobile)] protected bool _mobile;

    protected SlSite()
    {
    }

    [DataContract]
    public class SiteLocationPoint
    {
        private const string KeyLongitude = "long";
        private const string KeyLatitude = "lat";
        private const string KeyCgi = "cgi";

        /// <summary>
        /// Here cgi is read as a list of strings; longitude comes from the key long and latitude
        /// from lat.
        /// </summary>
        [DataMember(Name = KeyCgi)] protected IList<string> _cgi;
        [DataMember(Name = KeyLatitude)] protected double _lat;
        [DataMember(Name = KeyLongitude)] protected double _long;

        public IList<string> Cgi => _cgi;

        public double Lat => _lat;

        public double Long => _long;
    }
}
