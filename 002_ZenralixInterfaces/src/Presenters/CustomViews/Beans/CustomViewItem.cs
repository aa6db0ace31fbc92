/*
 * Builds the display model for one field cell of a custom view from an ICustomField definition. It
 * exposes that model through Pascal-case properties and through the lower-case IJsFieldData
 * members. The constructor copies the field's id, alias and type, then derives sub-type, options,
 * reference object id, dependencies, display format and keyboard type from type-specific field
 * interfaces. It falls back to zero, empty or null when the field is null or lacks that interface.
 * Options are kept as a JSON string, and most lower-case members are aliases over the same backing
 * properties.
 */
using Newtonsoft.Json;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Layouts.Models.Beans;
using Zenralix.Interfaces.Presenters.PresenterItems.Beans;
using Zenralix.Interfaces.Components.Custom.Utils.Converters;

namespace Zenralix.Interfaces.Presenters.CustomViews.Beans
{
	[System.Serializable]
	public class CustomViewItem : IJsFieldData
	{
		#region Constants

		/// <summary>
		/// Key under which the serialized options string is written.
		/// </summary>
		private const string KeyOptions = "options";

		#endregion

		#region Accessors
		/// <summary>
		/// The first non-empty name given to FieldName, used by the name setter as its fallback
		/// when null is assigned.
		/// </summary>
		private string _initialName;
		private string _fieldName;
		private bool _displayEditIconBase;

		/// <summary>
		/// Options live here as JSON text. A null string reads back as an empty list.
		/// </summary>
		[DataMember(Name = KeyOptions)]
		private string _optionsStr;
		#endregion

		/// <summary>
		/// A new item starts visible.
		/// </summary>
		public bool isVisible { get; set; } = true;

		#region Constructors

		/// <summary>
		/// Leaves _optionsStr null, so Options reads as an empty list, and FieldName and
		/// _initialName stay null.
		/// </summary>
		public CustomViewItem()
		{
		}

		/// <summary>
		/// Order matters: FieldType is assigned before GetRefCoId, GetDisplayFormat and
		/// GetKeyboardType, which switch on the FieldType property rather than on field. A null
		/// field gives id 0, empty alias, String type, no sub-type, empty options and RefCoId 0.
		/// </summary>
		public CustomViewItem(ICustomField field)
		{
			FieldId = field?.Id ?? 0;
			FieldAlias = field?.Alias ?? string.Empty;
			FieldType = field?.FieldType ?? CustomFieldType.String;
			FieldSubType = CalculateSubType(field);
			Options = ConstractOptions(field);
			FieldOptions = field?.FieldOptions ?? string.Empty;
			// True only for a DateTime field that implements ICustomFieldDateTime with OnlyDate
			// set.
			IsOnlyDate = field?.FieldType == CustomFieldType.DateTime && field is ICustomFieldDateTime dateTimeField && dateTimeField.OnlyDate;
			RefCoId = GetRefCoId(field);
			DependentFields = GetDependentFields(field);
			DependentFrom = GetDependentFrom(field);
			DisplayFormat = GetDisplayFormat(field);
			// Goes through the FieldName setter, so a non-empty name here becomes _initialName.
			FieldName = field?.Name ?? string.Empty;
			ReadOnlyScript = field?.ReadOnlyScript ?? string.Empty;
            KeyboardType = GetKeyboardType(FieldType);
		}

        /// <summary>
        /// Integer and Float get numeric keyboards, and every other type, such as Enum or DateTime,
        /// gets Text.
        /// </summary>
        private KeyboardTypes GetKeyboardType(CustomFieldType fieldType)
        {
            switch (fieldType)
            {
                case CustomFieldType.Integer:
                    return KeyboardTypes.Integer;
                case CustomFieldType.Float:
                    return KeyboardTypes.Float;
                default:
                    return KeyboardTypes.Text;
            }
        }

        #endregion

        #region Properties

        public FontSize FontSize { get; set; }

        public FontAlign TextAlign { get; set; }

        public bool IsBold { get; set; }

        public bool IsItalic { get; set; }

        public bool IsWrap { get; set; }

        public string ItemColor { get; set; }

        public string Title { get; set; }

        public string VisibleValue { get; set; }

        public string Value { get; set; }

        public string Placeholder { get; set; }

        public int Row { get; set; }

        public int Column { get; set; }

        public int Width { get; set; }

        public string Type { get; set; }

		public int FieldId { get; set; }

		public string FieldAlias { get; set; }

		/// <summary>
		/// Only the first non-empty value is captured as _initialName. Setting "Price" then "Cost"
		/// leaves _initialName as "Price" while FieldName becomes "Cost".
		/// </summary>
		public string FieldName
		{
			get => _fieldName;
			set
			{
				_fieldName = value;
				if (string.IsNullOrEmpty(_initialName))
				{
					_initialName = _fieldName;
				}
			}
		}

		public string ReadOnlyScript { get; set; }

		public CustomFieldType FieldType { get; set; }

		public object FieldSubType { get; set; }

		public bool IsOnlyDate { get; set; }

		/// <summary>
		/// Each read deserializes a new list, so edits to the returned list are lost unless the
		/// list is assigned back.
		/// </summary>
		public IList<OptionItem> Options
		{
			get { return _optionsStr == null ? new List<OptionItem>() : JsonConvert.DeserializeObject<IList<OptionItem>>(_optionsStr); }
			set { _optionsStr = JsonConvert.SerializeObject(value); }
		}

		public string FieldOptions { get; set; }

		public int RefCoId { get; set; }

		public IList<int> DependentFields { get; set; }

		public IList<int> DependentFrom { get; set; }

		public string DisplayFormat { get; set; }

		/// <summary>
		/// Setting the base also overwrites DisplayEditIcon. DisplayEditIcon can later change on
		/// its own while the base keeps its last value.
		/// </summary>
		public bool DisplayEditIconBase
		{
			get => _displayEditIconBase;
			set
			{
				_displayEditIconBase = value;
				DisplayEditIcon = value;
			}
		}
		public bool DisplayEditIcon { get; set; }

		public bool IsEditable { get; set; }

        public bool IsInlineEditing { get; set; }

		public KeyboardTypes KeyboardType { get; set; }

		#endregion

		#region Private methods

		/// <summary>
		/// Picks the sub-type by field type. It returns DisplayType for Boolean, and null for other
		/// types or when the field does not implement the matching interface.
		/// </summary>
		private static object CalculateSubType(ICustomField field)
		{
			switch (field?.FieldType)
			{
				case CustomFieldType.Enum:
					return (field as ICustomFieldArray)?.SubType;
				case CustomFieldType.Integer:
					return (field as ICustomFieldInteger)?.SubType;
				case CustomFieldType.Float:
					return (field as ICustomFieldFloat)?.SubType;
				case CustomFieldType.Boolean:
					return (field as ICustomFieldBoolean)?.DisplayType;
				default:
					return null;
			}
		}

		/// <summary>
		/// Builds options only for Enum fields that implement ICustomFieldArray with non-null
		/// Options. A StringValue array uses each string item's Id, and any other array uses the
		/// integer item's Id as text, so an integer item with Id 3 gets Value "3". An item of the
		/// other class gets a null Value.
		/// </summary>
		private static IList<OptionItem> ConstractOptions(ICustomField field)
		{
			var optionItems = new List<OptionItem>();
			if (field?.FieldType == CustomFieldType.Enum && field is ICustomFieldArray fieldArray &&
			    fieldArray.Options != null)
			{
				fieldArray.Options.ToList().ForEach(item => optionItems.Add(new OptionItem
				{
					Name = item.Name,
					Value = (field as ICustomFieldArray)?.SubType == CustomFieldArrayType.StringValue
							? (item as CustomFieldArrayItemString)?.Id
							: (item as CustomFieldArrayItemInteger)?.Id.ToString(),
					IsVisible = true
				}));
			}

			return optionItems;
		}

		/// <summary>
		/// Uses the already-assigned FieldType. Reference and ReferenceToList take ReferenceCoId,
		/// and anything else or a missing interface gives 0.
		/// </summary>
		private int GetRefCoId(ICustomField field)
		{
			switch (FieldType)
			{
				case CustomFieldType.Reference:
					return (field as ICustomFieldReference)?.ReferenceCoId ?? 0;
				case CustomFieldType.ReferenceToList:
					return (field as ICustomFieldReferenceToList)?.ReferenceCoId ?? 0;
			}

			return 0;
		}

		/// <summary>
		/// Only ICustomFieldReference supplies dependencies. Other fields, ReferenceToList
		/// included, get a new empty list.
		/// </summary>
		private IList<int> GetDependentFields(ICustomField field)
		{
			return (field as ICustomFieldReference)?.DependentFields ?? new List<int>();
		}

		private IList<int> GetDependentFrom(ICustomField field)
		{
			return (field as ICustomFieldReference)?.DependentFrom ?? new List<int>();
		}

		/// <summary>
		/// Same type switch as GetRefCoId, returning an empty string when no format applies.
		/// </summary>
		private string GetDisplayFormat(ICustomField field)
		{
			switch (FieldType)
			{
				case CustomFieldType.Reference:
					return (field as ICustomFieldReference)?.DisplayFormat ?? string.Empty;
				case CustomFieldType.ReferenceToList:
					return (field as ICustomFieldReferenceToList)?.DisplayFormat ?? string.Empty;
			}

			return string.Empty;
		}

		#endregion

		#region IJsFieldData implementation

		public string visibleScript { get; set; }

		#region IJsCustomData implementation

		/// <summary>
		/// Alias for IsEditable, so both names read and write the same flag.
		/// </summary>
		public bool isEnabled
		{
			get => IsEditable;
			set => IsEditable = value;
		}

		public string enabledScript { get; set; }

		public bool isRequired { get; set; }

		public string requiredScript { get; set; }

		public bool isSignature { get; set; }

		/// <summary>
		/// The stored Value stays a string, and each read and write converts it through
		/// CoTypeConverter using the current type and sub-type. Those should therefore be set
		/// before value is used.
		/// </summary>
		public object value
		{
			get => CoTypeConverter.ConvertBy(Value, type, FieldSubType, false);
			set => Value = CoTypeConverter.Stringify(type, value, FieldSubType);
		}

		public string alias
		{
			get => FieldAlias;
			set => FieldAlias = value;
		}

		/// <summary>
		/// Casts each OptionItem to IOptionItemWrapper on every read. Assignments are ignored.
		/// </summary>
		public IOptionItemWrapper[] options
		{
			get => Options.Cast<IOptionItemWrapper>().ToArray();
			set { }
		}

		public string fieldOptions
		{
			get => FieldOptions;
			set => FieldOptions = value;
		}

		public int coId { get; set; }

		public int ciId { get; set; }

		public CustomFieldType type
		{
			get => FieldType;
			set => FieldType = value;
		}

		public object subType
		{
			get => FieldSubType;
			set => FieldSubType = value;
		}

		#endregion
		#region IJsFieldData implementation

		/// <summary>
		/// Null is stored as an empty string and other objects through ToString, so 5 becomes "5".
		/// </summary>
		public object visibleValue
		{
			get => VisibleValue;
			set => VisibleValue = (value ?? string.Empty).ToString();
		}

		public int id
		{
			get => FieldId;
			set => FieldId = value;
		}

		/// <summary>
		/// Returns a new empty array on every read.
		/// </summary>
		public string[] attachments => new string[] { };

		/// <summary>
		/// Writes _fieldName directly, bypassing the FieldName setter, so _initialName never
		/// changes here. After FieldName "Price" then name "Cost", assigning null restores "Price".
		/// </summary>
		public string name
		{
			get => _fieldName;
			set => _fieldName = value ?? _initialName;
		}

		public bool isAttachmentEnabled { get; set; }

		public bool isCommentEnabled { get; set; }

		public bool isAttachmentChanged { get; set; }

		public bool multiselect { get; set; }

		#endregion

		#endregion
	}
}
