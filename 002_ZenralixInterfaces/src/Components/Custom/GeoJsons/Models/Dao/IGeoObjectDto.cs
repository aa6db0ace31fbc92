/*
 * Row for a stored geo object, keeping both an id and an offline id, GeoJSON and coordinates as
 * JSON text, and its own and parent record ids.
 */
namespace Zenralix.Interfaces.Components.Custom.GeoJsons.Models.Dao;

public interface IGeoObjectDto {
	int Id { get; set; }
	
	int OfflineId { get; set; }
	
	string Type { get; set; }
	
	string GeoJson { get; set; }

	string CoordinatesJson { get; set; }

	int CoId { get; set; }

	int CiId { get; set; }

	int FieldId { get; set; }

	int ParentCoId { get; set; }

	int ParentCiId { get; set; }
}
