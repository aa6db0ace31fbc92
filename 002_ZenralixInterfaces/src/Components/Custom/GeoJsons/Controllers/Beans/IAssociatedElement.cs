/*
 * Extends IGeoElement with CurrentDataId and the parent record's ParentCoAlias and ParentCiId, all
 * settable.
 */
namespace Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers.Beans;

public interface IAssociatedElement : IGeoElement {
	int CurrentDataId { get; set; }
	
	string ParentCoAlias { get; set; }
	
	int ParentCiId { get; set; }
}
