using System.Runtime.Serialization;
using Newtonsoft.Json;
using Zenralix.Implementations.Components.SlSites.Standard.Models.Dao;
using Zenralix.Interfaces.Components.SlSites.Models;

namespace Zenralix.Implementations.Components.SlSites.Standard.Models.Beans;

/// <summary>
/// A site (the place an event is done at) of the server's list; the JSON names come from the
/// DataMember attributes of SlSite.
/// </summary>
[DataContract]
public class SlSiteStandard : SlSite
{
    public SlSiteStandard()
    {
    }

    public SlSiteStandard(SlSiteDto dto)
    {
        _tableId = dto.TableId;
        _id = dto.Id;
        _name = dto.Name;
        _info = dto.Info;
        _locationPoint = JsonConvert.DeserializeObject<SiteLocationPoint>(dto.LocationPoint ?? "null");
        _mobile = dto.Mobile;
    }
}
