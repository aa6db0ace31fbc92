/*
 * One display rule of an appearance: a filter, a legend name, colors, a pin icon and text styling.
 * Most values come from the serializer through private property setters. The "transformation" and
 * "apply_to" strings are held in private fields, converted to enums after deserialization, and
 * converted back to strings before serialization.
 */
using System.Runtime.Serialization;
using Zenralix.Interfaces.Components.Custom.InstanceMapViews.Models.Beans.Map;
using Zenralix.Interfaces.Components.Globals.Extensions;

namespace Zenralix.Interfaces.Components.Custom.Appearances.Models.Beans
{
	[DataContract]
	public class CustomAppearanceRule
	{
		#region Constants

		const string KeyFilter = "filter";
		const string KeyNameOnLegend = "name_on_legend";
		const string KeyColor = "color";
		const string KeyPinIcon = "pin_icon";
		const string KeyTextColor = "text_color";
		const string KeyBgColor = "bg_color";
		const string KeyBold = "bold";
		const string KeyItalic = "italic";
		const string KeyLineThrough = "line_through";
		const string KeyTransformation = "transformation";
		const string KeyApplyTo = "apply_to";
		const string KeyField = "field";

		#endregion

		#region Fields

		/// <summary>
		/// Raw description strings; Transformation and ApplyTo hold the parsed enums.
		/// </summary>
		[DataMember(Name = KeyTransformation)]
		string _transformation;
		[DataMember(Name = KeyApplyTo)]
		string _applyTo;

		#endregion

		#region Properties

		[DataMember(Name = KeyFilter)]
		public string Filter { get; private set; }

		[DataMember(Name = KeyNameOnLegend)]
		public string NameOnLegend { get; private set; }

		[DataMember(Name = KeyColor)]
		public string Color { get; private set; }

		[DataMember(Name = KeyPinIcon)]
		public MapIcon PinIcon { get; private set; }

		[DataMember(Name = KeyTextColor)]
		public string TextColor { get; private set; }

		[DataMember(Name = KeyBgColor)]
		public string BgColor { get; private set; }

		[DataMember(Name = KeyBold)]
		public bool Bold { get; private set; }

		[DataMember(Name = KeyItalic)]
		public bool Italic { get; private set; }

		[DataMember(Name = KeyLineThrough)]
		public bool LineThrough { get; private set; }

		public AppearanceRuleTransformation Transformation { get; private set; }

		public AppearanceRuleApplyTo ApplyTo { get; private set; }

		[DataMember(Name = KeyField)]
		public string Field { get; private set; }

		#endregion

		#region Handling

		/// <summary>
		/// Maps each string by exact, case-sensitive comparison with the enum descriptions. A null
		/// or empty transformation, or the None description, gives None. The Lowercase description
		/// gives Lowercase. Any other text, for example a value that matches no description, gives
		/// Uppercase.
		/// </summary>
		[OnDeserialized]
		void OnDeserializing(StreamingContext context)
		{
			Transformation = string.IsNullOrEmpty(_transformation) || _transformation.Equals(AppearanceRuleTransformation.None.GetDescription()) ? AppearanceRuleTransformation.None
				: (_transformation.Equals(AppearanceRuleTransformation.Lowercase.GetDescription()) ? AppearanceRuleTransformation.Lowercase : AppearanceRuleTransformation.Uppercase);

			// The static object.Equals accepts a null _applyTo. Only the Column description gives
			// Column; null or any other text falls back to Cell.
			ApplyTo = Equals(_applyTo, AppearanceRuleApplyTo.Column.GetDescription()) ? AppearanceRuleApplyTo.Column : AppearanceRuleApplyTo.Cell;
		}

		[OnSerializing]
		void OnSerializing(StreamingContext context)
		{
			// Writes the descriptions of the current enum values, so a rule read with unrecognised
			// text is written back as Uppercase or Cell.
			_transformation = Transformation.GetDescription();

			_applyTo = ApplyTo.GetDescription();
		}
		#endregion
	}
}
