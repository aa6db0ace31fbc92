using Zenralix.Implementations.Components.Custom.Fields.Standard.Models.Beans;
using Zenralix.Implementations.Components.Custom.Fields.Standard.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Common.Beans;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;

using Newtonsoft.Json;

namespace Zenralix.Implementations.Components.Custom.Fields.Models.Beans;

/// <summary>
/// Represents a standard implementation of a GeoJSON object custom field.
/// </summary>
public class CustomFieldGeoJsonStandard :
	CustomFieldStandard,
	ICustomFieldGeoJson
{
	/// <summary>
	/// Initializes a new instance of the <see cref="CustomFieldGeoJsonStandard"/> class.
	/// </summary>
	public CustomFieldGeoJsonStandard()
	{
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="CustomFieldGeoJsonStandard"/> class using the specified data transfer object (DTO).
	/// </summary>
	/// <param name="dto">The data transfer object containing the information to initialize the custom field.</param>
	public CustomFieldGeoJsonStandard(CustomFieldDto dto) : base(dto)
	{
		// A GeoJsonType that cannot be parsed falls back to Point, so a field read from the cache
		// always has a type.
		DeserializeGeoJsonType(dto.GeoJsonType);
		AppearanceId = dto.AppearanceId;

		// Each optional setting is parsed on its own, so one bad JSON value leaves only that
		// property null and does not stop the others.
		DeserializeDefaultObjectTypePoints(dto.DefaultObjectTypePoints);
		DeserializeDefaultObjectTypeLinks(dto.DefaultObjectTypeLinks);
		DeserializeSearchDataSource(dto.SearchDataSource);
		DeserializeLinkPoints(dto.LinkPoints);
		SearchOnMap = dto.SearchOnMap;
	}

	/// <inheritdoc />
	public CustomFieldGeoJsonType GeoJsonType { get; protected internal set; }

	/// <inheritdoc />
	public int AppearanceId { get; protected internal set; }

	/// <inheritdoc />
	public CoIdAliasPair DefaultObjectTypePoints { get; protected internal set; }

	/// <inheritdoc />
	public CoIdAliasPair DefaultObjectTypeLinks { get; protected internal set; }

	/// <inheritdoc />
	public CoIdAliasPair SearchDataSource { get; protected internal set; }

	/// <inheritdoc />
	public bool SearchOnMap { get; protected internal set; }

	/// <inheritdoc />
	public LinkPoints LinkPoints { get; protected internal set; }

	/// <summary>
	/// Only JsonException, and the ArgumentNullException that a null value gives, are caught; any
	/// other exception from deserialization still propagates out of the constructor.
	/// </summary>
	private void DeserializeGeoJsonType(string json)
	{
		try
		{
			GeoJsonType = JsonConvert.DeserializeObject<CustomFieldGeoJsonType>(json);
		}
		catch (Exception e) when (e is JsonException or ArgumentNullException)
		{
			GeoJsonType = CustomFieldGeoJsonType.Point;
		}
	}

	/// <summary>
	/// If the JSON cannot be parsed, the property keeps its default, which is null.
	/// </summary>
	private void DeserializeDefaultObjectTypePoints(string json)
	{
		try
		{
			DefaultObjectTypePoints = JsonConvert.DeserializeObject<CoIdAliasPair>(json);
		}
		catch (Exception e) when (e is JsonException or ArgumentNullException)
		{
		}
	}

	private void DeserializeDefaultObjectTypeLinks(string json)
	{
		try
		{
			DefaultObjectTypeLinks = JsonConvert.DeserializeObject<CoIdAliasPair>(json);
		}
		catch (Exception e) when (e is JsonException or ArgumentNullException)
		{
		}
	}

	private void DeserializeSearchDataSource(string json)
	{
		try
		{
			SearchDataSource = JsonConvert.DeserializeObject<CoIdAliasPair>(json);
		}
		catch (Exception e) when (e is JsonException or ArgumentNullException)
		{
		}
	}

	private void DeserializeLinkPoints(string json)
	{
		try
		{
			LinkPoints = JsonConvert.DeserializeObject<LinkPoints>(json);
		}
		catch (Exception e) when (e is JsonException or ArgumentNullException)
		{
		}
	}
}
