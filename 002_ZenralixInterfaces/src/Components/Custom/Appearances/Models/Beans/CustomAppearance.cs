/*
 * Models a custom appearance definition read from JSON: colors, an icon, display flags, several
 * rule lists, and duration and resource descriptors. The data-contract serializer fills most
 * fields directly. After deserialization, a callback turns the raw "type" string into
 * AppearanceType. If "script_result" holds a JSON object or its string form, the callback also
 * pulls the "data" list and the "resources" object out of it. Before serialization, the enum is
 * turned back into its description string, so Type and the wire value stay in step.
 */
using Zenralix.Interfaces.Components.Custom.Resources.Models.Beans;
using Zenralix.Interfaces.Components.Custom.InstanceMapViews.Models.Beans.Map;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zenralix.Interfaces.Components.Custom.Appearances.Models.Beans
{
	[DataContract]
	public class CustomAppearance : CustomResource
	{
		#region Constants

		const string KeyType = "type";
		const string KeyName = "name";
		const string KeyColor = "color";
		const string KeyPinIcon = "pin_icon";
		const string KeyShowSitesUsers = "show_sites_users";
		const string KeyRules = "rules";
		const string KeyPointRules = "point_rules";
		const string KeyLinkRules = "link_rules";
		const string KeySegmentRules = "segment_rules";
		const string KeyStartAtField = "start_at_field";
		const string KeyEndAtField = "end_at_field";
		const string KeyAccessFields = "access_fields";
		const string KeyAmPmGrouping = "am_pm_grouping";
		const string KeySummaryLoad = "summary_load";
		const string KeyShowCapacity = "show_capacity";
		const string KeyDefaultBackgroundColor = "default_background_color";
		const string KeyDefaultMarkColor = "default_mark_color";
		const string KeyDuration = "duration";
		const string KeyResource = "resource";
		const string KeyTextRules = "text_rules";
		const string KeyMarkRules = "mark_rules";
		const string KeyBackgroundColorRules = "background_color_rules";
		const string KeyOptions = "options";
		const string KeyScriptResult = "script_result";
		const string KeyData = "data";
		const string KeyResources = "resources";

		#endregion

		#region Fields

		/// <summary>
		/// Raw "type" string from JSON. Only the serialization callbacks use it; Type exposes the
		/// parsed enum instead.
		/// </summary>
		[DataMember(Name = KeyType)]
		string _deserializedType;
		/// <summary>
		/// Not a data member. It is set from _deserializedType after deserialization and copied
		/// back before serialization.
		/// </summary>
		protected AppearanceType _type;

		[DataMember(Name = KeyName)]
		protected string _name;

		[DataMember(Name = KeyColor)]
		protected string _color;

		[DataMember(Name = KeyPinIcon)]
		protected MapIcon _pinIcon;

		[DataMember(Name = KeyShowSitesUsers)]
		protected bool _showSitesUsers;

		[DataMember(Name = KeyRules)]
		protected IList<CustomAppearanceRule> _rules;

		[DataMember(Name = KeyPointRules)]
		protected IList<CustomPointRule> _pointRules;

		[DataMember(Name = KeyLinkRules)]
		protected IList<CustomLinkRule> _linkRules;

		[DataMember(Name = KeySegmentRules)]
		protected IList<CustomSegmentRule> _segmentRules;

		[DataMember(Name = KeyStartAtField)]
		protected AppearanceField _startAtField;

		[DataMember(Name = KeyEndAtField)]
		protected AppearanceField _endAtField;

		[DataMember(Name = KeyAccessFields)]
		protected string _accessFields;

		[DataMember(Name = KeyAmPmGrouping)]
		protected bool _amPmGrouping;

		[DataMember(Name = KeySummaryLoad)]
		protected bool _summaryLoad;

		[DataMember(Name = KeyShowCapacity)]
		protected bool _showCapacity;

		[DataMember(Name = KeyDefaultBackgroundColor)]
		protected string _defaultBackgroundColor;

		[DataMember(Name = KeyDefaultMarkColor)]
		protected string _defaultMarkColor;

		[DataMember(Name = KeyDuration)]
		protected AppearanceDuration _duration;

		[DataMember(Name = KeyResource)]
		protected AppearanceResource _resource;

		[DataMember(Name = KeyTextRules)]
		protected IList<TextRule> _textRules;

		[DataMember(Name = KeyMarkRules)]
		protected IList<MarkRule> _markRules;

		[DataMember(Name = KeyBackgroundColorRules)]
		protected IList<BackgroundColorRule> _backgroundColorRules;

		/// <summary>
		/// Kept as an untyped object; Options renders it as text.
		/// </summary>
		[DataMember(Name = KeyOptions)]
		protected object _options;

		/// <summary>
		/// May arrive as a JSON string or as a JObject. OnDeserializing accepts both forms and
		/// ignores any other.
		/// </summary>
		[DataMember(Name = KeyScriptResult)]
		protected object _scriptResult;

		/// <summary>
		/// Neither field is a data member. Both are filled only by FillDataAndResources from
		/// script_result, and they stay null when script_result is missing or lacks the keys.
		/// </summary>
		protected IList<AppearanceData> _data;
		protected AppearanceResources _resources;

		#endregion

		#region Properties

		public AppearanceType Type
		{
			get { return _type; }
		}

		public string Name
		{
			get { return _name; }
		}

		public string Color
		{
			get { return _color; }
		}

		public MapIcon PinIcon
		{
			get { return _pinIcon; }
		}

		public bool ShowSitesUsers
		{
			get { return _showSitesUsers; }
		}

		public IList<CustomAppearanceRule> Rules
		{
			get { return _rules; }
		}

		public IList<CustomPointRule> PointRules
		{
			get { return _pointRules; }
		}

		public IList<CustomLinkRule> LinkRules
		{
			get { return _linkRules; }
		}

		public IList<CustomSegmentRule> SegmentRules
		{
			get { return _segmentRules; }
		}

		public AppearanceField StartAtField
		{
			get { return _startAtField; }
		}

		public AppearanceField EndAtField
		{
			get { return _endAtField; }
		}

		public string AccessFields
		{
			get { return _accessFields; }
		}

		public bool AmPmGrouping
		{
			get { return _amPmGrouping; }
		}

		public bool SummaryLoad
		{
			get { return _summaryLoad; }
		}

		public bool ShowCapacity
		{
			get { return _showCapacity; }
		}

		public string DefaultBackgroundColor
		{
			get { return _defaultBackgroundColor; }
		}

		public string DefaultMarkColor
		{
			get { return _defaultMarkColor; }
		}

		public AppearanceDuration Duration
		{
			get { return _duration; }
		}

		public AppearanceResource Resource
		{
			get { return _resource; }
		}

		public IList<TextRule> TextRules
		{
			get { return _textRules; }
		}

		public IList<MarkRule> MarkRules
		{
			get { return _markRules; }
		}

		public IList<BackgroundColorRule> BackgroundColorRules
		{
			get { return _backgroundColorRules; }
		}

		public string Options
		{
			// String interpolation turns a null _options into an empty string, not null.
			get { return $"{_options}"; }
		}

		public IList<AppearanceData> Data
		{
			get { return _data; }
		}

		public AppearanceResources Resources
		{
			get { return _resources; }
		}

		#endregion
		#region Handling

		/// <summary>
		/// Runs after the serializer has filled the fields. If either the type lookup or the JSON
		/// parse throws, the catch sets the type to Unknown. A parse failure that follows a
		/// successful lookup therefore also replaces the type that was already parsed.
		/// </summary>
		[OnDeserialized]
		void OnDeserializing(StreamingContext context)
		{
			try
			{
				_type = _deserializedType.GetValueFromDescription<AppearanceType>();

				// Example: a script_result of "{\"data\":[],\"resources\":{\"limit\":5}}" arrives
				// as a string and is parsed, giving an empty data list and resources with Limit 5.
				// A null value matches no case and leaves both fields null.
				switch (_scriptResult)
				{
					case string strJObject:
						FillDataAndResources(JObject.Parse(strJObject));
						break;
					case JObject jObject:
						FillDataAndResources(jObject);
						break;
				}
			}
			catch (Exception)
			{
				_type = AppearanceType.Unknown;
			}
		}

		/// <summary>
		/// Walks every top-level property of the script result and converts only "data" and
		/// "resources", matching keys exactly and case-sensitively; other keys are ignored. Values
		/// go through Newtonsoft's ToObject, so members map by the data-contract names of
		/// AppearanceData and AppearanceResources.
		/// </summary>
		void FillDataAndResources(JObject jObject)
		{
			foreach (var keyValuePair in jObject)
			{
				if (keyValuePair.Key.Equals(KeyData))
					_data = keyValuePair.Value?.ToObject<IList<AppearanceData>>();

				if (keyValuePair.Key.Equals(KeyResources))
					_resources = keyValuePair.Value?.ToObject<AppearanceResources>();
			}
		}

		/// <summary>
		/// Writes the enum's description back into the "type" member, so a serialized instance
		/// reads back as the same AppearanceType.
		/// </summary>
		[OnSerializing]
		void OnSerializing(StreamingContext context)
		{
			_deserializedType = _type.GetDescription();
		}

		#endregion
	}
}
