namespace Zenralix.Interfaces.Components.JsEnvironments.Wrappers
{
	/// <summary>
	/// A map as scripts work with it: its features, the legend sections and groups they belong to,
	/// and the selection. Arguments and results are script values (objects and arrays); T is the
	/// engine's script object type, used where a feature object is changed in place.
	/// </summary>
	public interface IJsMapUiObject<T> : IJsUiObject
	{
		/// <summary>
		/// The attributes of the map view itself.
		/// </summary>
		object mapAttributes { get; }
		object options { get; }

		object getFeatures();
		object getFirstFeature();
		object getFeature(string section, string name);
		/// <summary>
		/// Replaces all features; returns nothing.
		/// </summary>
		void setFeatures(object features);
		/// <summary>
		/// Adds a feature or replaces the one found by searchAttr ("section" and "key" or "id");
		/// true when a feature was replaced.
		/// </summary>
		bool setFeature(object searchAttr, object feature);
		/// <summary>
		/// Applies changed features to the map; false when the features were never loaded.
		/// </summary>
		bool update();
		bool rebuildCache();

		object addSection(object section);
		object getSection(object searchAttrs);
		void adjustFeatureSection(T feature, object sectionAttrs);
		object addGroup(object group);
		object getGroup(object searchAttrs);
		void adjustFeatureGroup(T feature, object groupAttrs);

		void setSelected(object features);
		void setSelected(object features, object selected);
		object getSelected();
	}
}
